/*
 * Holds one text message in a settable property that starts as an empty string rather than null,
 * for callers to fill and read.
 */
namespace AlveLix
{
    /// <summary>
    /// Summary description for PanMessageClass.
    /// </summary>
    public class PanMessageClass
    {
        private string _Message = "";
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                _Message = value;
            }
        }

        public PanMessageClass()
        {
        }

    }
}
