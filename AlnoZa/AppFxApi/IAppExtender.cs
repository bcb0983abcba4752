using System.Windows.Forms;
using AlnoZa.Utils;

namespace AlnoZa.AppFxApi
{
    /// <summary>
    /// A plug-in that the application notifies of what the user does, and that may take over an action.
    /// </summary>
    public interface IAppExtender
    {
        void Init(ILogWriter log, Form mainForm, ILocalizedFormList locMgr, PropsProvider props, string regKey);
        object DoAction(string action, Form form, object arg1, object arg2);
        object Get(string name);
    }

    /// <summary>
    /// The extender used when none is configured: it does nothing.
    /// </summary>
    public class DummyExtender : IAppExtender
    {
        public void Init(ILogWriter log, Form mainForm, ILocalizedFormList locMgr, PropsProvider props, string regKey)
        {
        }

        public object DoAction(string action, Form form, object arg1, object arg2)
        {
            return null;
        }

        public object Get(string name)
        {
            return null;
        }
    }
}
