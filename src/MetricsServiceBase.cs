/*
 * Abstract component contract that each metrics backend implements, so MetricsManager can forward
 * calls without knowing the backend. Init is called from the manager's Start before the first
 * session start. Each other method is called by the manager method of the same name.
 */
using UnityEngine;
using IAP.Base;

public abstract class MetricsServiceBase : MonoBehaviour {
	public abstract void Init();
	/// <summary>
	/// Receives the CRC-derived id built by MetricsManager for the new session.
	/// </summary>
	public abstract void NotifySessionStart(long sessionId);
    public abstract void NotifySessionEnd();
	public abstract void NotifyPurchaseHints(string packId, int numberOfHints, float packPrice, int purchaseNumber);
	public abstract void NotifyPurchaseLevelPack(LevelPack pack, float packPrice, int purchaseNumber);
	public abstract void NotifyShowAd(string agency, string location);
	public abstract void NotifyClickAd(string agecy, string location);
	public abstract void NotifyLevelStart(LevelPack pack, int level);
	public abstract void NotifyLevelCompleted(LevelPack pack, int level, int stars);
	public abstract void NotifyLevelRestart(LevelPack pack, int level);
	public abstract void NotifyLevelFail(LevelPack pack, int level);
	public abstract void NotifyLevelUseHint(LevelPack pack, int level);
	public abstract void NotifyShowedInviteWindow(LevelPack pack, int level);
	public abstract void NotifyInviteMessageSent(LevelPack pack, int level);
	public abstract void NotifyPostFBPhoto(LevelPack pack, int level);
	public abstract void NotifyPostFBFeed(LevelPack pack, int level);
}
