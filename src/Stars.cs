/*
 * Shows a three-star rating on sprites named "Star_01" to "Star_03", mapped from the object's own
 * children at Awake. ShowStars stores the count and colors and redraws; OnEnable redraws from the
 * stored values, so a re-enabled object keeps its rating.
 */
using UnityEngine;

public class Stars : MonoBehaviour {
    private ObjectMapper mapper;
    public int stars;
    private Color onColor;
    private Color offColor;
    private bool show0Stars;
    private Vector3 starsPosition;

    private void Awake() {
        this.Setup();
    }

    private void Setup() {
        this.mapper = new ObjectMapper();
        this.mapper.MapAll(base.gameObject);
    }

    public void ShowStars(int stars, Color onColor, Color offColor, bool show0Stars) {
        this.show0Stars = show0Stars;
        this.onColor = onColor;
        this.offColor = offColor;
        this.stars = stars;
        this.DoAnimation();
    }

    public void HideStars() {
        this.Show(false);
    }

    /// <summary>
    /// Hides the stars by offsetting each one 20000 units vertically rather than disabling it;
    /// Setup reruns if this is called before Awake.
    /// </summary>
    private void Show(bool showing) {
        if (this.mapper == null) {
            this.Setup();
        }
        for (int i = 1; i < 4; i++) {
            string key = "Star_0" + i;
            this.mapper.sprites[key].SetOffset(new Vector3(0f, showing ? 0f : 20000f, 0f));
        }
    }

    private void DoAnimation() {
        // With show0Stars false, a zero rating hides all stars; otherwise stars 1 up to the count
        // get onColor. For example, stars = 2 colors Star_01 and Star_02 on and Star_03 off.
        if (!this.show0Stars && this.stars == 0) {
            this.Show(false);
            return;
        }
        this.Show(true);
        for (int i = 1; i < 4; i++) {
            string key = "Star_0" + i;
            if (this.stars < i) {
                this.mapper.sprites[key].SetColor(this.offColor);
            }
            else {
                this.mapper.sprites[key].SetColor(this.onColor);
            }
        }
    }

    /// <summary>
    /// Before any ShowStars call, stars is 0 and show0Stars is false, so this hides the stars.
    /// </summary>
    private void OnEnable() {
        this.DoAnimation();
    }
}
