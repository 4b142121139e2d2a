namespace Fly.FlyCommon
{
    /// <summary>
    /// 证明文书类型
    /// </summary>
    public enum ProofType
    {
        /// <summary>
        /// 开奖证明 
        /// </summary>
        Aop = 0,
        /// <summary>
        /// 未中证明 
        /// </summary>
        Nobw = 1,
        /// <summary>
        /// 领奖证明
        /// </summary>
        Afcp = 2
    }

    /// <summary>
    /// 数据库内部标记
    /// </summary>
    public enum DbType
    {
        /// <summary>
        /// These members carry no explicit values, so their numbers follow declaration order from
        /// 0. Inserting or reordering members changes any stored values.
        /// </summary>
        QD,
        Zbdlry,
        Unknow,
        WF,
        LC
    }
    /// <summary>
    /// 部类型
    /// </summary>
    public enum BllType
    {
        /// <summary>
        /// 基本
        /// </summary>
        Basic = 0,
        /// <summary>
        /// 企业
        /// </summary>
        Enterprise = 1,
        /// <summary>
        /// 个人
        /// </summary>
        Person = 2,
        /// <summary>
        /// 操作
        /// </summary>
        Operation = 3,
        /// <summary>
        /// 查询
        /// </summary>
        Query = 4,
        /// <summary>
        /// 项目
        /// </summary>
        Project = 5
    }

    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DbProviderType : byte
    {
        /// <summary>
        /// Backed by byte, running from SqlServer = 0 to SqlServerCe = 10 in declaration order, so
        /// order matters wherever the number is stored.
        /// </summary>
        SqlServer,
        MySql,
        SQLite,
        Oracle,
        ODBC,
        OleDb,
        Firebird,
        PostgreSql,
        DB2,
        Informix,
        SqlServerCe
    }
}
