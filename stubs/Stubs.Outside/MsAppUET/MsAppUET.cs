// Stands in for MsAppUET, an advertising-conversion tracker: a plain stand-in that sends nothing.
namespace MsAppUET
{
    public class MsAppUET
    {
        /// <summary>
        /// Would report a purchase as a conversion; the stand-in sends nothing.
        /// </summary>
        public void TrackPurchase()
        {
        }
    }
}
