/*
 * Do fires a configurable set of UI transitions together: reveal or hide up to two bistate panels,
 * bring in or dismiss a panel, and play up to two animations. A field left null skips its action.
 * The panel calls are issued in the same frame. The animations start from coroutines after their
 * delays, so Do returns before they play.
 */
using UnityEngine;
using System.Collections;

public class RevealAndHidePanels : MonoBehaviour {
    public UIBistateInteractivePanel panelToReveal;
    public UIBistateInteractivePanel panelToReveal2;


    public UIBistateInteractivePanel panelToHide;
    public UIBistateInteractivePanel panelToHide2;

    public UIPanel panelToBringIn;
    public UIPanel panelToDismiss;

    public Animation animToPlay;
    public string animationId;
    public float animDelay;

    public Animation animToPlay2;
    public string animationId2;
    public float animDelay2;

    public void Do()
    {
        if (panelToReveal != null)
        {
            panelToReveal.Reveal();
        }

        if (panelToReveal2 != null)
        {
            panelToReveal2.Reveal();

        }        

        if (panelToHide != null)
        {
            panelToHide.Hide();  

        }

        if (panelToHide2 != null)
        {
            panelToHide2.Hide();

        }

        if (panelToBringIn != null)
        {
           panelToBringIn.BringIn();      
        }

        if (panelToDismiss != null)
        {
          panelToDismiss.Dismiss();
        }


        // The coroutine runs on this component, so it only plays if this object is still active
        // after animDelay seconds.
        if (animToPlay != null)
        {
          
            StartCoroutine(AnimPlay());
        }

        if (animToPlay2 != null)
        {
          
            StartCoroutine(AnimPlay2());
        }
    }

    IEnumerator AnimPlay()
    {
        yield return new WaitForSeconds(animDelay);
        // animationId names the clip that Animation.Play starts.
        animToPlay.Play(animationId);
    }

    IEnumerator AnimPlay2()
    {
        yield return new WaitForSeconds(animDelay2);
        animToPlay2.Play(animationId2);
    }
}
