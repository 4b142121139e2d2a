namespace Fly.PDF.BLL
{
 /// <summary>
 /// Receipt PDF outcome: code, description and file path, each null until set.
 /// </summary>
 internal   class PDFXmlResult
    {
        /// <summary>
        /// 状态代码
        /// </summary>
        public  string Code { get; set; }

     /// <summary>
     /// 状态说明
     /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string File { get; set; }

    }
}
