/*
 * Shows a progress dialog for a firmware upgrade of one NetPlug. InitStatusPopup hooks the handler
 * IhmShowProgressPopup into three upgrade sources and fills in the title and warning text. Each
 * source then reports a message key and a percentage. The handler moves each report onto the UI
 * thread, then updates the label and bar or ends the dialog.
 */
using System;
using System.Windows.Forms;
using SelroNor;
using SoftPlugMib;

namespace LorroTo
{
  public partial class IhmProgressPopup : Form
  {
    private MainForm mainForm;
    private delegateIhmShowProgressPopup dIhmShowProgressPopup;
    private NetPlugForm.delegateThreadUpgradeVersIhmShowProgress dVersShowProgressPopup;
    private FirmwareAV.FirmwareAV.delegateFirmwareUpgradeVersIhmShowProgress dFirmwareAVVersShowProgressPopup;
    private TeldeRel.HomePlugPacket.delegateFirmwareUpgradeVersIhmShowProgress dFirmware85MVersShowProgressPopup;

    public IhmProgressPopup(MainForm _mainForm)
    {
      mainForm = _mainForm;
      InitializeComponent();
    }

    /// <summary>
    /// Must run before any progress report arrives, because the handler's cross-thread path invokes
    /// dIhmShowProgressPopup, which is created here. The 0–100 range set at the end bounds the
    /// percentages callers may send.
    /// </summary>
    public void InitStatusPopup(NetPlug _netPlug)
    {
      dIhmShowProgressPopup = new delegateIhmShowProgressPopup(IhmShowProgressPopup);

      dVersShowProgressPopup = new NetPlugForm.delegateThreadUpgradeVersIhmShowProgress(IhmShowProgressPopup);
      NetPlugForm.AddDelegateIhmShowProgress(dVersShowProgressPopup);

      dFirmwareAVVersShowProgressPopup = new FirmwareAV.FirmwareAV.delegateFirmwareUpgradeVersIhmShowProgress(IhmShowProgressPopup);
      FirmwareAV.FirmwareAV.AddDelegateIhmShowProgress(dFirmwareAVVersShowProgressPopup);

      dFirmware85MVersShowProgressPopup = new TeldeRel.HomePlugPacket.delegateFirmwareUpgradeVersIhmShowProgress(IhmShowProgressPopup);
      TeldeRel.HomePlugPacket.AddDelegateIhmShowProgress(dFirmware85MVersShowProgressPopup);

      this.Text = mainForm.RM.GetString("NetPlug.Upgrader.Titre") + _netPlug.NetPlugName;
      IhmProgressPopupLabel1.Text = "";
      IhmProgressPopupLabel2.Text = mainForm.RM.GetString(_netPlug.NetPlugProtocol == HomePlugProtocol.HomePlugAV ? "NetPlug.Upgrader.Err008.AV" : "NetPlug.Upgrader.Err008.85M");
      IhmProgressPopupBar.Minimum = 0;
      IhmProgressPopupBar.Maximum = 100;
    }

    // -1 : upgrade termine, -2 : upgrade abandonne, sinon pourcentage
    private void IhmShowProgressPopup(string _s, int _p)
    {
      if (IhmProgressPopupBar.InvokeRequired)
      {
        try
        {
          // Invoke blocks the reporting thread until the UI thread has run this same method, where
          // InvokeRequired is false. Failures of that call are logged rather than thrown back into
          // the upgrade thread.
          this.Invoke(dIhmShowProgressPopup, new object[] { _s, _p });
        }
        catch (Exception e)
        {
          SoftPlugLogger.Info("IhmShowProgressPopup msg=" + e.Message);
        }
      }
      else
      {
        // Setting DialogResult closes a form shown with ShowDialog, so -1 ends it as OK and -2 as
        // Abort, without touching the bar.
        if (_p == -1)
          DialogResult = DialogResult.OK;
        else if (_p == -2)
          DialogResult = DialogResult.Abort;
        else
        {
          IhmProgressPopupLabel1.Text = mainForm.RM.GetString(_s);
          IhmProgressPopupBar.Value = _p;
        }
        Cursor.Current = Cursors.WaitCursor;
      }
    }
  }
}
