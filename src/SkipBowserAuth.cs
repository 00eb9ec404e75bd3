/*
 * On Awake, stores three fixed authentication-related strings in PlayerPrefs under their keys, so
 * anything that reads those keys afterwards gets these values.
 */
using UnityEngine;



public class SkipBowserAuth : MonoBehaviour
    {

        private void Awake()
        {
            PlayerPrefs.SetString("AUTH_FORCE_USER_NAME_PASSWORD_PLAYER_PREFS_KEY", "ps5");

            PlayerPrefs.SetString("AUTH_TEST_RG_USER_NAME_PLAYER_PREFS_KEY", "test_user_1");
            PlayerPrefs.SetString("AUTH_TEST_RG_PASSWORD_PLAYER_PREFS_KEY", "<TEST_USER_PASSWORD>");
        }

}
