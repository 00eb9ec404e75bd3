using Photon.Pun;
using UnityEngine;

public class OfflineNotification : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Shown only in offline mode and hidden otherwise; it is checked once at Start, so a later
        // mode change does not update it.
        this.gameObject.SetActive( PhotonNetwork.OfflineMode );
    }

}
