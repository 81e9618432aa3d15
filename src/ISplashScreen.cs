/*
 * Three-call contract that takes messages, a load-complete signal and a bring-to-front request.
 */
namespace Melratra
{
    public interface ISplashScreen
    {
        void AddMessage (string message);
        void LoadComplete ();
        void BringToFront ();
    }
}
