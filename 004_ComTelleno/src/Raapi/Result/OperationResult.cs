/*
 * Common base for RA operation results. It holds a numeric return code, the message ICADictionary
 * maps that code to, an optional extra message and a success flag, and formats them for display.
 * Either SetReturnCode overload refreshes the base message along with the code, so the two stay
 * consistent.
 */
using System;
using Com.Telleno.Raapi.Dictionary;

namespace Com.Telleno.Raapi.Result
{
    public abstract class OperationResult
    {
        // return code returned from ica
        private long returnCode = 0;

        // message of the @returnCode when RaApi compilied
        private String baseMessage = "";

        // extend message the debug use
        private String extMessage = "";
        
        /// <summary>
        /// Consulted by Success only when returnCode is nonzero. Being internal, it can be set
        /// directly inside this assembly as well as through Success.
        /// </summary>
        internal bool success = false;

        protected OperationResult()
        { 
        }

        /// <summary> 获取全局返回码（ReturnCode）对应的信息 </summary>
        public String BaseMessage
        {
            get
            {
                return baseMessage;
            }
        }

        /// <summary> 额外信息，用于和返回的全局返回码相配合，更精确地返回操作结果详情 </summary>
        public String ExtMessage
        {
            get
            {
                return extMessage;
            }
            set
            {
                this.extMessage = value;
            }
        }

        /// <summary> 判定操作是否成功 </summary>
        public bool Success
        {
            // A zero return code always reports success, whatever success holds. Because
            // returnCode starts at 0, a new result reads as successful until a nonzero code is
            // set. For example, code 0 with success false still gives true.
            get
            {
                if (returnCode == 0) return true;
                else return success;
            }
            set
            {
                this.success = value;
            }
        }

        /// <summary> 取消息，返回"信息码(16进制格式) + 信息".</summary>
        public String Message
        {
            get
            {
                // The extra message is appended in its own brackets only when it is not exactly
                // the empty string. A null ExtMessage therefore still appends "[]".
                return "信息码=[0x" + HexCode + "]，信息=["
                + baseMessage + "]" + ("".Equals(extMessage) ? "" : "[" + extMessage + "]");
            }
        }

        /// <summary> 取信息码 (16进制格式) </summary>
        public String HexCode
        {
            get
            {
                ICADictionary icaDictionary = new ICADictionary();
                return icaDictionary.GetHexCode(returnCode);
            }
        }

        /// <summary> 获取ReturnCode </summary>
        public long GetReturnCode()
        {
            return returnCode;
        }

        /// <summary> 设置ReturnCode </summary>
        public void SetReturnCode(long returnCode)
        {
            this.returnCode = returnCode;
            ICADictionary icaDictionary = new ICADictionary();
            this.baseMessage = icaDictionary.GetMessage(returnCode);
        }

        /// <summary> 设置ReturnCode </summary>
        public void SetReturnCode(String hexCode)
        {
            // The hex text is converted to the numeric code first, so the message lookup uses the
            // same value that GetReturnCode later returns.
            ICADictionary icaDictionary = new ICADictionary();
            returnCode = icaDictionary.GetLongCode(hexCode);
            this.baseMessage = icaDictionary.GetMessage(returnCode);
        }
    }
}
