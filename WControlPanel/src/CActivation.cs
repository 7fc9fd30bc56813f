using System;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// Registration and activation of the licence from the control panel: asks for the KeyCode
    /// (and its security token where the KeyCode needs one) and hands it to the service.
    /// </summary>
    public class CActivation
    {
        private Form _owner;
        private CClientExport _cx;

        public CActivation(Form owner, CClientExport cx)
        {
            _owner = owner;
            _cx = cx;
        }

        public WelbeTix ShowFrmRegistration()
        {
            return Activate("This software is not activated. Enter your KeyCode to register it, if possible using Copy and Paste");
        }

        public WelbeTix ShowFrmActivation()
        {
            return Activate(null);
        }

        /// <summary>
        /// A KeyCode that does not decode is refused here; a well-formed one goes to the service,
        /// which asks the licence server for its authorization.
        /// </summary>
        private WelbeTix Activate(string promptOrNull)
        {
            string keyCode;
            string passPhrase;
            LicenseKeyData keyData;
            WelbeTix res = CUIUtils.ObtainKeyCodeAndSecurityTokenUI_(_owner, promptOrNull, out keyCode, out passPhrase);
            if (res == WelbeTix.OK)
            {
                res = KeyCodeCodec.DecodeKeyCode(keyCode, out keyData);
                if (res != WelbeTix.OK)
                {
                    CMbx.MbxErr("The KeyCode is in an invalid format: " + keyCode);
                    return res;
                }
                CCommand command = new CCommand(CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeActivation);
                command.licenseRequest = new clr0();
                command.licenseRequest.rt3 = clr0.rt0.Activate;
                command.licenseRequest.kc3 = keyCode;
                res = ClientService.Instance.SendStandardCommand(ref command);
            }
            return res;
        }
    }
}
