/*
 * Settings screen attached on first use to "Screen_Settings". Start binds the color-blind and
 * audio toggles, and the audio-mood toggle when it exists, to methods here, and listens for user
 * data. Each Show then syncs those toggles, the login button text and the promo row from
 * ServerData and LoginManager before the base menu is shown. Toggle handlers flip the stored
 * setting and redraw their toggle. The login button subscribes to login events only for the length
 * of one login attempt.
 */
using UnityEngine;

public class SettingsMenu : Menu {
    private static SettingsMenu instance;
    private AudioSource audioSource;
    private Purchaser purchaser;
    private AudioClip clip;

    public static SettingsMenu GetInstance() {
        if (instance == null) {
            instance = MakeInstance();
        }
        return instance;
    }

    private static SettingsMenu MakeInstance() {
        GameObject go = GameObject.Find("Screen_Settings");
        if (go == null) {
            Debug.LogError("menu not found!");
            return null;
        }
        return go.AddComponent<SettingsMenu>();
    }

    /// <summary>
    /// "Toggle_ColorBlind" and "Toggle_Audio" must be in the mapping or these lookups throw;
    /// "Toggle_AudioMood" is optional.
    /// </summary>
    private void Start() {
        this.mapper.toggleButtons["Toggle_ColorBlind"].scriptWithMethodToInvoke = this;
        this.mapper.toggleButtons["Toggle_ColorBlind"].methodToInvoke = "ColorBlindToggle";
        this.mapper.toggleButtons["Toggle_Audio"].scriptWithMethodToInvoke = this;
        this.mapper.toggleButtons["Toggle_Audio"].methodToInvoke = "AudioToggle";
        if (this.mapper.toggleButtons.ContainsKey("Toggle_AudioMood")) {
            this.mapper.toggleButtons["Toggle_AudioMood"].scriptWithMethodToInvoke = this;
            this.mapper.toggleButtons["Toggle_AudioMood"].methodToInvoke = "AudioMoodToggle";
            // The audio-mood toggle's own sound source is taken and then cleared on the toggle, so
            // AudioMoodToggle plays its chosen clip through that source instead of the toggle
            // playing its own sound.
            this.audioSource = this.mapper.toggleButtons["Toggle_AudioMood"].soundToPlay;
            this.mapper.toggleButtons["Toggle_AudioMood"].soundToPlay = null;
        }
        LoginManager.onReceviedUserData += this.OnReceivedUserData;
    }

    private void OnDestroy() {
        LoginManager.onReceviedUserData -= this.OnReceivedUserData;
    }

    /// <summary>
    /// State is refreshed on every Show because settings and login can change while the screen is
    /// hidden.
    /// </summary>
    public override void Show() {
        this.UpdatePromoButton();
        this.UpdateColorBlindToggle();
        this.UpdateAudioToggle();
        this.UpdateAudioMoodToggle();
        this.UpdateFBButton();
        base.Show();
    }

    private void Button_BackClick() {
        this.Hide();
        MainMenu.GetInstance().Show();
    }

    protected override void OnBack() {
        this.Button_BackClick();
    }

    private void Button_RestoreClick() {
        Debug.Log("Restore Purchases");
        // The purchaser is fetched on the first restore, since Start does not set it.
        if (this.purchaser == null) {
            this.purchaser = Purchaser.GetInstance();
        }
        this.purchaser.RestoreTransactions();
    }

    private void Button_EmailClick() {
        if (ServerData.debugLog) {
            Debug.Log("Button_EmailClick");
        }
        EtceteraAndroid.showEmailComposer("support@dorberia.example", "Android Move Support", string.Empty, false);
    }

    private void Button_FacebookClick() {
        if (ServerData.debugLog) {
            Debug.Log("like click");
        }
        UVBinding.openDorberiaFBPage();
    }

    private void ColorBlindToggle() {
        ServerData.instance.SetColorBlind(!ServerData.instance.IsColorBlind());
        this.UpdateColorBlindToggle();
    }

    private void UpdateColorBlindToggle() {
        // Here state 0 means color-blind on, whereas the audio toggle uses state 1 for muted; for
        // example, muted gives SetState(1) there.
        this.mapper.toggleButtons["Toggle_ColorBlind"].SetState(ServerData.instance.IsColorBlind() ? 0 : 1);
    }

    private void AudioToggle() {
        ServerData.instance.SetMute(!ServerData.instance.IsMute());
        this.UpdateAudioToggle();
    }

    private void UpdateAudioToggle() {
        this.mapper.toggleButtons["Toggle_Audio"].SetState(ServerData.instance.IsMute() ? 1 : 0);
    }

    private void AudioMoodToggle() {
        Debug.Log("Audio Mood Toggle");
        // Flips between "MAJOR" and "MINOR"; any other value becomes "MAJOR".
        ServerData.audioMood = ((ServerData.audioMood == "MAJOR") ? "MINOR" : "MAJOR");
        this.UpdateAudioMoodToggle();
        // Plays the clip that UpdateAudioMoodToggle picked for the new mood, so the update must
        // run first. audioSource is set only when "Toggle_AudioMood" exists, which is also the
        // only case in which this handler is wired.
        this.audioSource.PlayOneShot(this.clip);
    }

    private void UpdateAudioMoodToggle() {
        if (!this.mapper.toggleButtons.ContainsKey("Toggle_AudioMood")) {
            return;
        }
        this.mapper.toggleButtons["Toggle_AudioMood"].SetState((ServerData.audioMood == "MAJOR") ? 0 : 1);
        // "MAJOR" loads the major success clip; any other mood loads the minor one.
        this.clip = (AudioClip)((ServerData.audioMood == "MAJOR") ? UnityEngine.Resources.Load("Audio/SFX/Major/Success C Maj") : UnityEngine.Resources.Load("Audio/SFX/Minor/Success Min"));
    }

    private void Button_LikeUsClick() {
        if (ServerData.debugLog) {
            Debug.Log("like click");
        }
        UVBinding.openDorberiaFBPage();
    }

    private void UpdateFBButton() {
        if (LoginManager.GetInstance().IsLoggedIn()) {
            this.mapper.texts["Text_Body_FBConnect"].Text = "Logout " + User.me.firstName + " " + User.me.lastName;
        }
        else {
            this.mapper.texts["Text_Body_FBConnect"].Text = "Login";
        }
    }

    private void UpdatePromoButton() {
        // The promo row is removed only once server data is ready and reports no promo code; while
        // data is not ready, the row stays.
        if (ServerData.ready && string.IsNullOrEmpty(ServerData.GetInstance().getPromoCode())) {
            this.RemovePromoItem();
        }
    }

    private void RemovePromoItem() {
        int? promoIndex = null;
        // Finds the first row whose object name contains "PromoCode"; if none is found, the list
        // is left unchanged, so later Shows do nothing once the row is gone.
        for (int i = 0; i < this.mapper.scrollList.Count; i++) {
            if (this.mapper.scrollList.GetItem(i).gameObject.name.Contains("PromoCode")) {
                promoIndex = i;
                break;
            }
        }
        if (promoIndex.HasValue) {
            this.mapper.scrollList.RemoveItem(promoIndex.Value, true);
        }
    }

    private void Button_FBConnectClick() {
        // Works as a toggle: when logged in, it logs out and relabels at once; otherwise the label
        // updates later from OnLogin.
        if (LoginManager.GetInstance().IsLoggedIn()) {
            LoginManager.GetInstance().Logout();
            this.UpdateFBButton();
        }
        else {
            LoginManager.GetInstance().onLogin += this.OnLogin;
            LoginManager.GetInstance().onLoginFailed += this.OnLoginFailed;
            LoginManager.GetInstance().Login();
        }
    }

    private void Button_PromoClick() {
        PromoManager.GetInstance().GetPromoCode();
    }

    private void UnregisterFBEvents() {
        LoginManager.GetInstance().onLogin -= this.OnLogin;
        LoginManager.GetInstance().onLoginFailed -= this.OnLoginFailed;
    }

    private void OnLogin() {
        // Both outcomes unsubscribe, so each attempt's handlers are removed once it succeeds or
        // fails.
        this.UnregisterFBEvents();
        this.UpdateFBButton();
    }

    private void OnLoginFailed() {
        this.UnregisterFBEvents();
    }

    private void OnReceivedUserData() {
        this.UpdateFBButton();
    }
}
