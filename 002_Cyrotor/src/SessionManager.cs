/// <summary>
/// Sets the base manager's SessionClass to Session, and gives the nested Preferences class a fixed
/// order execution lag of 0.2 seconds, read through a static property.
/// </summary>
public class SessionManager : Cyrotor.Unity.Session.SessionManager
{
    public SessionManager()
    {
        base.SessionClass = typeof (Session);
    }

    public abstract class Preferences
    {
        private static float orderLagInSecond;

        static Preferences()
        {
            orderLagInSecond = 0.2f;
        }

        protected Preferences()
        {
        }

        public static float OrderExecutionLagInSecond
        {
            get { return orderLagInSecond; }
        }
    }
}
