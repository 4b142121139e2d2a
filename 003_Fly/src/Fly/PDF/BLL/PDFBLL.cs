/*
 * Turns an HTML template, found by function code in templates/Temp.xml and filled from a JSON
 * string of placeholder values, into a signed PDF that is cached on disk under a configured
 * folder. It can also convert raw HTML or a fetched URL to PDF without signing. GenevatePDF drives
 * the main path: it checks the target path and returns an existing file if there is one. Otherwise
 * it runs GetHtmlTemp, HTMLTempReplace, ConvertHtmlTextToPDF, PDFSetSign and SavePDF in that
 * order. The public ABCpdf methods share the page size and drawing rectangle held in _pageSetting,
 * and most paths need HttpContext.Current, so they only work during a web request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text;
using Newtonsoft.Json;
using iTextSharpSign;
using System.Configuration;
using System.Xml;
using WebSupergoo.ABCpdf8;

namespace Fly.PDF.BLL
{
     /// <summary>
        ///  生成PDF
        /// </summary>
        public class PDFBLL
        {
            /// <summary>
            /// PDF参数类（用于设置页脚大小，页面大小等信息）
            /// </summary>
            PDFPageSetting _pageSetting;
            /// <summary>
            /// 使用默认页面设置创建实例
            /// </summary>
            public PDFBLL()
            {
                // These defaults match the fallbacks used by the other constructor, so either way
                // of creating an instance gives ConvertHtmlTextToPagePDF and
                // ConvertHtmlUrlToAbcPDF a usable page size and rectangle.
                _pageSetting = new PDFPageSetting()
                {
                    StrPageSize = "A4",
                    StrRect = "14 14 566 810",
                };
            }
            /// <summary>
            /// 使用指定页面设置创建实例
            /// </summary>
            /// <param name="pageSetting">页面设置</param>
            public PDFBLL(PDFPageSetting pageSetting)
            {
                // A new setting object is built instead of keeping the caller's, so later changes
                // to pageSetting do not reach this instance; null or empty values fall back to
                // "A4" and "14 14 566 810", and a null pageSetting itself throws here.
                _pageSetting = new PDFPageSetting()
                {
                    StrPageSize = string.IsNullOrEmpty(pageSetting.StrPageSize) ? "A4" : pageSetting.StrPageSize,
                    StrRect = string.IsNullOrEmpty(pageSetting.StrRect) ? "14 14 566 810" : pageSetting.StrRect,
                };
            }

            /// <summary>
            /// 生成生成PDF
            /// </summary>
            /// <param name="fileName">文件名</param>
            /// <param name="funcCode">功能编号</param>
            /// <param name="parameters">参数</param>
            /// <returns>PDF二进制文件</returns>
            public byte[] GenevatePDF(string fileName, string funcCode, string parameters)
            {
                // Any missing argument returns null before any template or file is touched.
                if (string.IsNullOrEmpty(funcCode) || string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(parameters))
                    return null;
                try
                {
                    // The folder is the configured fileUrl plus the function code, mapped to a
                    // physical path; with fileUrl unset it is just funcCode + "/" relative to the
                    // current request. In the check that follows, the base path is trimmed and
                    // then given exactly one separator, so a sibling folder such as "pdf2" beside
                    // a base "pdf" fails the StartsWith test.
                    string savePath = HttpContext.Current.Server.MapPath(this.GetFilePath() + funcCode + "/");
                    //文件须在保存目录之内（"\"也按目录分隔符算）
                    if (!Path.GetFullPath((savePath + fileName).Replace('\\', '/')).StartsWith(Path.GetFullPath(HttpContext.Current.Server.MapPath(this.GetFilePath())).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                        return null;
                    // A file already saved under this name is returned as it is, so a later call
                    // with the same fileName and funcCode ignores its parameters and makes no new
                    // signature.
                    if (File.Exists(savePath + fileName))
                    {
                        //如果已经存在
                        Stream fileStream = new FileStream(savePath + fileName, FileMode.Open, FileAccess.Read);
                        byte[] file = new byte[fileStream.Length];
                        // Disposing the BinaryReader also closes fileStream, which has no using of
                        // its own.
                        using (BinaryReader reader = new BinaryReader(fileStream))
                            reader.Read(file, 0, file.Length);
                        return file;
                    }
                    // A funcCode with no matching template, or a replacement step that yields
                    // null, ends in the null return at the bottom.
                    var htmltemp = GetHtmlTemp(funcCode);
                    if (htmltemp != null)
                    {
                        string htmlText = this.HTMLTempReplace(htmltemp.File, parameters);
                        if (htmlText != null)
                        {
                            byte[] file = this.ConvertHtmlTextToPDF(htmlText);
                            // The template Title is passed on as the signature reason, and the
                            // fixed string is handed to PdfReader as the password for opening the
                            // unsigned bytes; the signed bytes, not the raw ABCpdf output, are
                            // what is saved and returned.
                            byte[] filesign = PDFSetSign(file, htmltemp.Title, "<pdf-password>", "");
                            // Saving comes before returning, so the next call with the same
                            // fileName takes the cached branch above.
                            this.SavePDF(savePath, fileName, filesign);
                            return filesign;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions reach the caller here, whereas the public ABCpdf methods write
                    // them into the response and return null.
                    throw ex;
                }

                return null;

            }
            /// <summary>
            /// 获取Html内容
            /// </summary>
            /// <param name="funcCode">功能编号</param>
            /// <param name="parameters">参数</param>
            /// <returns></returns>
            public string GetPdfSource(string funcCode, string parameters)
            {
                // Same lookup and replacement as GenevatePDF but stops at the HTML, so nothing is
                // rendered, signed or saved; null means no template or no usable parameters.
                var htmltemp = GetHtmlTemp(funcCode);
                if (htmltemp == null)
                    return null;
                return this.HTMLTempReplace(htmltemp.File, parameters);
            }

            /// <summary>
            /// html模板替换
            /// </summary>
            /// <param name="htmlTemp">模板文件</param>
            /// <param name="parameters">参数列表</param>
            /// <returns></returns>
            private  string HTMLTempReplace(string htmlTemp, string parameters)
            {
                // The template path from Temp.xml is read relative to the current request; an
                // unreadable file and an empty one both lead to the null return below.
                string htmlText = ConvertHtmlText(htmlTemp);
                // Parameters are a flat JSON object of placeholder to text, for example
                // {"$Name":"A<B"}; the JSON literal null gives a null dictionary.
                Dictionary<string, string> dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(parameters);
                if (dictionary == null || string.IsNullOrEmpty(htmlText))
                    return null;
                // The server time is added as one more placeholder; if the parameters already
                // contain the key $ServerDateTime, Dictionary.Add throws.
                dictionary.Add("$ServerDateTime", DateTime.Now.ToString());
                foreach (string item in dictionary.Keys)
                {
                    if (htmlText.Contains(item.Trim()))//防止参数中添加非法数据，检测参数是否能匹配
                    {
                        // Keys and values are trimmed and values HTML-encoded, so with the example
                        // above every "$Name" in the template becomes "A&lt;B".
                        htmlText = htmlText.Replace(item.Trim(), ToHtml(dictionary[item].Trim()));
                    }
                }

                return htmlText;
            }
            /// <summary>
            /// 读取HTML
            /// </summary>
            /// <param name="htmlTemp">HTML源数据</param>
            /// <returns></returns>
            private string ConvertHtmlText(string htmlTemp)
            {
                string convertHtmlText = string.Empty;
                try
                {
                    // MapPath resolves htmlTemp against the current request; any failure to open
                    // or read the file is caught and reported as null.
                    StreamReader sr = new StreamReader(HttpContext.Current.Server.MapPath(htmlTemp), Encoding.UTF8);
                    convertHtmlText = sr.ReadToEnd();
                    sr.Close();
                }
                catch
                {
                    return null;
                }

                return convertHtmlText;
            }
            /// <summary>
            /// 利用ABCpdf生成PDF文件
            /// </summary>
            /// <param name="htmlText">Html内容</param>
            /// <returns></returns>
            private byte[] ConvertHtmlTextToPDF(string htmlText)
            {
                if (string.IsNullOrEmpty(htmlText))
                    return null;
                Doc theDoc = new Doc();
                // TopDown makes ABCpdf measure y coordinates from the top of the page.
                theDoc.TopDown = true;
                // Shrinks the default drawing rectangle by 24 points left and right and 48 points
                // top and bottom; this path does not use _pageSetting.
                theDoc.Rect.Inset(24, 48);
                // The ChineseS argument lets the 宋体 font render Simplified Chinese text.
                theDoc.Font = theDoc.AddFont("宋体", "ChineseS");
                // Returns the ID of the first rendered chunk; the second argument asks for paged
                // output so the rest can be chained on.
                int theID = theDoc.AddImageHtml(htmlText, true, 0, false);
                // Each pass adds a page and flows the next part of the same HTML onto it until
                // Chainable reports nothing left; HTML that fits on one page stops after the first
                // check.
                while (true)
                {
                    if (!theDoc.Chainable(theID))
                        break;
                    theDoc.Page = theDoc.AddPage();
                    theID = theDoc.AddImageToChain(theID);
                }
                // The bytes are taken before Clear, which empties the document.
                byte[] buffer = theDoc.GetData();
                theDoc.Clear();
                return buffer;
            }
            /// <summary>
            /// PDF增加签名
            /// </summary>
            /// <param name="memory">PDF二进制文件</param>
            /// <param name="signTitle">签名标题</param>
            /// <param name="signTxt">签名加密前字符串</param>
            /// <param name="signContact">签名人联系方式</param>
            /// <returns></returns>
            private byte[] PDFSetSign(byte[] memory, string signTitle, string signTxt, string signContact = "")
            {
                MetaData md = new MetaData();
                // pfx/bm.pfx is resolved against the current request, and Cert loads its key and
                // chain in the constructor, so a wrong path or password fails here before any
                // signing.
                Cert c = new Cert(HttpContext.Current.Server.MapPath(@"pfx/bm.pfx"), "<certificate-password>");//证书密码;

                // signTxt is turned into ASCII bytes and passed as the password PdfReader uses to
                // open memory.
                PdfReader reader = new PdfReader(memory, System.Text.Encoding.ASCII.GetBytes(signTxt));// string文本加密字符串
                // The MetaData is empty, so the signed file gets no extra info entries.
                PDFSigner ps = new PDFSigner(reader, c, md);
                // signTitle becomes the signature reason and signContact the contact, with an
                // empty location and no visible signature box.
                return ps.Sign(signTitle, signContact, "", false);
            }
            /// <summary>
            /// 保存PDF
            /// </summary>
            /// <param name="filePath">保存路径</param>
            /// <param name="fileName">文件名</param>
            /// <param name="file">PDF二进制文件</param>
            private void SavePDF(string filePath, string fileName, byte[] file)
            {
                try
                {
                    // The directory is created on demand, so the first save for a new funcCode
                    // works; FileMode.Create overwrites any file of the same name.
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    using (FileStream fs = new FileStream(filePath + fileName, FileMode.Create))
                    {
                        fs.Write(file, 0, file.Length);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            /// <summary>
            /// 获取PDF文件保存文件路径
            /// </summary>
            /// <returns></returns>
            private string GetFilePath()
            {
                string filePath = string.Empty;
                // Without a fileUrl app setting the base is the empty string, which makes the save
                // folder relative to the request path.
                if (ConfigurationManager.AppSettings["fileUrl"] != null)
                {
                    filePath = ConfigurationManager.AppSettings["fileUrl"];
                }
                return filePath;
            }
            /// <summary>
            /// 读取XML获取Html模板
            /// </summary>
            /// <param name="funcCode">功能编号</param>
            /// <returns></returns>
            private PDFXmlResult GetHtmlTemp(string funcCode)
            {
                XmlDocument doc = new XmlDocument();
                // Temp.xml is loaded again on every call, resolved against the current request, so
                // edits to it take effect on the next request.
                doc.Load(HttpContext.Current.Server.MapPath("templates/Temp.xml"));
                XmlNode root = doc.DocumentElement;
                XmlNode fnode = null;
                // The descendant XPath finds FuncCode elements under any FuncCodes element in the
                // document; the first whose Code attribute equals funcCode exactly, case-sensitive
                // and untrimmed, is used.
                foreach (XmlNode node in root.SelectNodes("//FuncCodes//FuncCode"))
                {
                    if (node.Attributes["Code"] != null && node.Attributes["Code"].Value == funcCode)
                    {
                        fnode = node;
                        break;
                    }
                }
                // A match needs a non-empty File attribute, and both File and Title must exist on
                // the node, because their Value is read without a null check.
                if (fnode == null || string.IsNullOrEmpty(fnode.Attributes["File"].Value))
                    return null;
                else
                {
                    PDFXmlResult result = new PDFXmlResult();
                    result.Code = fnode.Attributes["Code"].Value.Trim();
                    result.File = fnode.Attributes["File"].Value.Trim();
                    result.Title = fnode.Attributes["Title"].Value.Trim();
                    return result;
                }
            }
            /// <summary>
            /// html分页模板替换
            /// </summary>
            /// <param name="htmlTemp">模板文件</param>
            /// <param name="parameters">参数列表</param>
            /// <returns></returns>
            private string HTMLPageTempReplace(string htmlTemp, string parameters)
            {
                // Same as HTMLTempReplace except that values go in without ToHtml, so a parameter
                // value can carry HTML markup into the page.
                string htmlText = ConvertHtmlText(htmlTemp);
                Dictionary<string, string> dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(parameters);
                if (dictionary == null || string.IsNullOrEmpty(htmlText))
                    return null;
                dictionary.Add("$ServerDateTime", DateTime.Now.ToString());
                foreach (string item in dictionary.Keys)
                {
                    if (htmlText.Contains(item.Trim()))//防止参数中添加非法数据，检测参数是否能匹配
                    {
                        htmlText = htmlText.Replace(item.Trim(), dictionary[item].Trim());
                    }
                }

                return htmlText;
            }
            /// <summary>
            /// 获取服务器数据
            /// </summary>
            /// <param name="url">服务器地址</param>
            /// <returns></returns>
            private string GetHttpData(string url)
            {
                string error = null;
                string responseText = null;
                System.Net.WebResponse response = null;
                System.Net.WebRequest request = System.Net.WebRequest.Create(url);
                // The request gets 50000 ms, that is 50 seconds, to respond.
                request.Timeout = 50000;
                try
                {
                    // On failure the error text is written into the current HTTP response and
                    // responseText stays null, which every converter that calls this method turns
                    // into a null result.
                    response = request.GetResponse();
                }
                catch (System.Net.WebException webExc)
                {
                    error = webExc.Message;
                    System.Web.HttpContext.Current.Response.Write(error);
                }
                catch (System.Exception exc)
                {
                    error = exc.ToString();
                    System.Web.HttpContext.Current.Response.Write(error);
                }
                finally
                {
                    // The body is read in finally only when a response arrived, and it is always
                    // decoded as UTF-8.
                    if (response != null)
                    {
                        StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8"));
                        responseText = reader.ReadToEnd();
                        reader.Close();
                        response.Close();
                    }
                }
                return responseText;
            }
            #region 利用ABCpdf生成PDF文件 公共方法
            /// <summary>
            /// 利用ABCpdf生成PDF文件
            /// </summary>
            /// <param name="htmlText">Html内容</param>
            /// <returns></returns>
            public byte[] ConvertHtmlTextToPagePDF(string htmlText)
            {
                if (string.IsNullOrEmpty(htmlText))
                    return null;
                try
                {
                    // Unlike ConvertHtmlTextToPDF, no font is set and the layout comes from
                    // _pageSetting instead of a fixed inset.
                    Doc theDoc = new Doc();
                    theDoc.TopDown = true;
                    // By default these are "A4" for the media box and "14 14 566 810" for the
                    // drawing rectangle, and every chained page reuses them.
                    theDoc.MediaBox.String = _pageSetting.StrPageSize;
                    theDoc.Rect.String = _pageSetting.StrRect;
                    int theID = theDoc.AddImageHtml(htmlText, true, 840,true);
                    while (true)
                    {
                        if (!theDoc.Chainable(theID))
                            break;
                        theDoc.Page = theDoc.AddPage();
                        theID = theDoc.AddImageToChain(theID);
                    }
                    byte[] buffer = theDoc.GetData();
                    theDoc.Clear();
                    return buffer;
                }
                catch (Exception ex)
                {
                    // Failures are written into the current response and reported as null, so
                    // callers must check for null rather than catch.
                    HttpContext.Current.Response.Write(ex.ToString());
                    return null;
                }
            }
            /// <summary>
            /// 获取远程服务器文件流媒体
            /// </summary>
            /// <param name="url"></param>
            /// <returns></returns>
            public byte[] ConvertHtmlItextToAbcPDF(string url)
            {
                try
                {
                    // A failed fetch gives null HTML, which ConvertHtmlTextToPagePDF returns as
                    // null.
                    string htmlText = this.GetHttpData(url);
                    return this.ConvertHtmlTextToPagePDF(htmlText);
                }
                catch (Exception ex)
                {
                    HttpContext.Current.Response.Write(ex.ToString());
                    return null;
                }
            }
            /// <summary>
            /// 利用ABCpdf生成PDF文件（URL地址）
            /// </summary>
            /// <param name="url"></param>
            /// <returns></returns>
            public byte[] ConvertHtmlUrlToAbcPDF(string url)
            {
                try
                {
                    Doc theDoc = new Doc();
                    theDoc.TopDown = true;
                    theDoc.MediaBox.String = _pageSetting.StrPageSize;
                    theDoc.Rect.String = _pageSetting.StrRect;
                    //模拟ie方式等待加载页面
                    theDoc.HtmlOptions.ContentCount = 20;
                    // Together with ContentCount above, these options give a slow or script-driven
                    // page time to load: up to 10 retries, a 200000 ms timeout, and scripts
                    // enabled.
                    theDoc.HtmlOptions.RetryCount = 10;
                    theDoc.HtmlOptions.Timeout = 200000;
                    theDoc.HtmlOptions.UseScript = true;
                    theDoc.SetInfo(0, "HostWebBrowser", "0");
                    // The URL is fetched and rendered by ABCpdf itself, not through GetHttpData.
                    int theID = theDoc.AddImageUrl(url, true, 840, true);
                    while (true)
                    {
                        if (!theDoc.Chainable(theID))
                            break;
                        theDoc.Page = theDoc.AddPage();
                        theID = theDoc.AddImageToChain(theID);
                    }
                    // Flatten runs only after every page has been chained, just before the bytes
                    // are taken.
                    theDoc.Flatten();
                    byte[] buffer = theDoc.GetData();
                    theDoc.Clear();
                    return buffer;
                }
                catch (Exception ex)
                {
                    HttpContext.Current.Response.Write(ex.ToString());
                    return null;
                }
            }
            #endregion

            #region 利用iTextSharp生成 公共方法

            /// <summary>
            /// 利用ITextSharp生成PDF文件
            /// </summary>
            /// <param name="htmlText">Html内容</param>
            /// <returns></returns>
            [Obsolete("已过时，使用时请使用ITextSharp 5.4.5版本，同时会存在无法签名的问题。")]
            public byte[] ConvertHtmlItextToPDF(string htmlText)
            {
                if (string.IsNullOrEmpty(htmlText))
                    return null;
                //将html文本转换为字节码
                byte[] htmlByteArr = System.Text.Encoding.UTF8.GetBytes(htmlText);
                Stream htmlStream = new MemoryStream(htmlByteArr);
                //生成PDF文件
                MemoryStream outstream = new System.IO.MemoryStream();
                Document document = new Document(PageSize.A4);
                PdfWriter writer = PdfWriter.GetInstance(document, outstream);
                // The open action set below jumps to page 1 at the top-left corner with zoom 1.
                PdfDestination pdfDest = new PdfDestination(PdfDestination.XYZ, 0, document.PageSize.Height, 1f);
                document.Open();
                //使用 ITextSharp 包中的 HTMLWorker 类，解析html
                HTMLWorker htmlparser = new HTMLWorker(document);
                PdfAction action = PdfAction.GotoLocalPage(1, pdfDest, writer);
                writer.SetOpenAction(action);
                // HTMLWorker parses the UTF-8 stream and adds its elements straight into the open
                // document.
                htmlparser.Parse(new StreamReader(htmlStream, Encoding.UTF8));

                // Closing the document finishes writing the PDF into outstream;
                // MemoryStream.ToArray still works after outstream is closed.
                document.Close();
                htmlStream.Close();
                outstream.Close();
                return outstream.ToArray();
            }
            [Obsolete("已过时，使用时请使用ITextSharp 5.4.5版本，同时会存在无法签名的问题。")]
            public byte[] ConvertHtmlItextToPDFNew(string url)
            {
                try
                {
                    string htmlText = this.GetHttpData(url);
                    // A failed fetch gives null HTML, which ConvertHtmlItextToPDF returns as null.
                    return this.ConvertHtmlItextToPDF(htmlText);
                }
                catch (Exception ex)
                {
                    HttpContext.Current.Response.Write(ex.ToString());
                    return null;
                }
            }
            [Obsolete("由AbcPDF替代。")]
            public byte[] GenevatePagingPDF(string fileName, string funcCode, string parameters)
            {
                if (string.IsNullOrEmpty(funcCode) || string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(parameters))
                    return null;
                try
                {
                    var htmltemp = GetHtmlTemp(funcCode);
                    if (htmltemp != null)
                    {
                        // Uses the unencoded replacement and the iTextSharp converter; the result
                        // is neither signed nor saved, and fileName is only checked for being
                        // empty.
                        string htmlText = this.HTMLPageTempReplace(htmltemp.File, parameters);
                        return this.ConvertHtmlItextToPDF(htmlText);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                return null;
            }
            #endregion

            /// <summary>
            /// 文本转换为Html
            /// </summary>
            /// <param name="str">文本</param>
            /// <returns></returns>
            public static string ToHtml(string str)
            {
                if (string.IsNullOrEmpty(str))
                    return str;
                // & is encoded first so the entities added by the following lines are not encoded
                // a second time; for example "a<b\nc" becomes "a&lt;b<br />c".
                str = str.Replace("&", "&amp;");
                str = str.Replace("\"", "&quot;");
                str = str.Replace("<", "&lt;");
                str = str.Replace(">", "&gt;");
                str = str.Replace("\n", "<br />");
                return str;
            }
            /// <summary>
            /// Html转换为文本
            /// </summary>
            /// <param name="str">Html内容</param>
            /// <returns></returns>
            public static string ToTXT(string str)
            {
                if (string.IsNullOrEmpty(str))
                    return str;
                // Turns the four entities back into characters, and both <br /> and <br/> into a
                // newline.
                str = str.Replace("&amp;", "&");
                str = str.Replace("&quot;", "\"");
                str = str.Replace("&lt;", "<");
                str = str.Replace("&gt;", ">");
                str = str.Replace("<br />", "\n");
                str = str.Replace("<br/>", "\n");
                return str;
            }
        }



}
