using System.Windows.Forms;
using SelroNor;
using SoftPlugMib;

namespace LorroTo
{
    /// <summary>
    /// Messages à l'utilisateur : chaque message est écrit dans le journal puis montré dans une
    /// boîte. Appelé d'un autre thread, la boîte est montrée par le thread de la fenêtre principale.
    /// </summary>
    public static class Message
    {
        #region Donnees
        /// <summary>
        /// Fenêtre principale, qui montre les messages venus d'un autre thread.
        /// </summary>
        internal static Control Owner;
        /// <summary>
        /// Dernier message donné à l'utilisateur.
        /// </summary>
        public static string Last;

        private delegate void delegateShowBox(string _titre, string _message, MessageBoxIcon _icon);
        #endregion

        #region Erreur, Information, Avertissement
        public static void Err(string _message) { Show("", _message, MessageBoxIcon.Error); }
        public static void Err(string _titre, string _message, string _detail) { Show(_titre, _message + "\n" + _detail, MessageBoxIcon.Error); }
        public static void Err(string _titre, string _message, NetPlug _netPlug) { Show(_titre, _message + "\n" + _netPlug, MessageBoxIcon.Error); }

        public static void Info(string _message) { Show("", _message, MessageBoxIcon.Information); }
        public static void Info(string _titre, string _message, string _detail) { Show(_titre, _message + "\n" + _detail, MessageBoxIcon.Information); }
        public static void Info(string _titre, string _message, NetPlug _netPlug) { Show(_titre, _message + "\n" + _netPlug, MessageBoxIcon.Information); }

        public static void Warn(string _message) { Show("", _message, MessageBoxIcon.Warning); }
        public static void Warn(string _titre, string _message, string _detail) { Show(_titre, _message + "\n" + _detail, MessageBoxIcon.Warning); }
        public static void Warn(string _titre, string _message, NetPlug _netPlug) { Show(_titre, _message + "\n" + _netPlug, MessageBoxIcon.Warning); }
        #endregion

        #region Affichage
        private static void Show(string _titre, string _message, MessageBoxIcon _icon)
        {
            Last = _message;
            SoftPlugLogger.Info("Message " + _icon + " : " + _message);
            // Venu d'un thread de travail : la boîte est postée au thread de la fenêtre, sans
            // l'attendre
            Control _owner = Owner;
            if (_owner != null && _owner.IsHandleCreated && _owner.InvokeRequired)
                _owner.BeginInvoke(new delegateShowBox(ShowBox), new object[] { _titre, _message, _icon });
            else
                ShowBox(_titre, _message, _icon);
        }

        private static void ShowBox(string _titre, string _message, MessageBoxIcon _icon)
        {
            MessageBox.Show(_message, _titre, MessageBoxButtons.OK, _icon);
        }
        #endregion
    }
}
