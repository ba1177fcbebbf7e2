/*
 * Holds a message, a numeric code and a token, with no behaviour of its own.
 */
using GalaSoft.MvvmLight;

namespace Talberio.Scada.UI.Page.Model
{
    public class Result
    {
        public string msg { get; set; }

        public int code { get; set; }

        public string token { get; set; }    

        public Result() 
        { 

        }

    }
}
