/*
 * Component pairing a player slot with its Photon voice view and voice controller.
 */
using Photon.Voice.PUN;

public class VoiceRegistration : ComponentRegistration<VoiceSettings, VoiceRegistration>
{
    public int playerSlot;
    public PhotonVoiceView photonVoiceView;
    public PicoVoiceController picoVoiceController;
}
