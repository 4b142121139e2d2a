namespace Com.Telleno.Raapi.Result {
	/// <summary>
	/// 证书更新返回结果
	/// </summary>
	public class RenewResult : OperationResult {
	}
}
