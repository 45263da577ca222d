/*
 * Opens Facebook share dialogs on Android: one for an image saved under the persistent data path
 * and one for a feed post. Each outcome is reported through a static callback. Each show method
 * subscribes its handlers just before opening the dialog, and each handler removes its
 * subscriptions before reporting, so a dialog reports once.
 */
using UnityEngine;
using System.Collections;
using Prime31;
using System.IO;
using System.Collections.Generic;
using System;

public static class FacebookUtil {
	
	public static Action<bool> onPostPhotoFinished;
	public static Action<bool> onPostFeedFinished;
	
	public static bool AllowPublishOnBehalf() {
		return false;
	}
	
	public static void showPostImage(string text, string pathToImage, string link) {
		pathToImage = Application.persistentDataPath + "/" + pathToImage;
		
		if (ServerData.debugLog) Debug.Log("showPostMessageDialogWithImage " + pathToImage);
		
		// A missing file only logs an error; onPostPhotoFinished is not invoked.
		if(!File.Exists(pathToImage)) {
			Debug.LogError("there is no screenshot avaialable at path: " + pathToImage);
			return;
		}
		
		FacebookManager.facebookComposerCompletedEvent += FBComposerFinished;
		FacebookAndroid.showPostMessageDialogWithImage(text, pathToImage, link);
	}
	
	static void FBComposerFinished(bool success) {
		FacebookManager.facebookComposerCompletedEvent -= FBComposerFinished;
		
		if(onPostPhotoFinished != null) onPostPhotoFinished(success);
	}
	
	private static void completionHandler(string error, object result) {
		if (error != null) {
			Debug.Log ("Failed " + error);
			return;
		}

		Debug.Log ("Succcess");
		
	}
	
	public static void showPostToFeed(Hashtable ht, string imageURL) {
		if (ServerData.debugLog) Debug.Log("showPostToFeed " + imageURL);
		// ht must hold link, name, caption and description, since ToString is called on each
		// value; imageURL becomes the picture.
		var parameters = new Dictionary<string,string>(){
			{ "link", ht["link"].ToString() },
			{ "name", ht["name"].ToString() },
			{ "picture", imageURL },
			{ "caption", ht["caption"].ToString() },
			{ "description", ht["description"].ToString() }
		};
		
		FacebookManager.dialogCompletedWithUrlEvent += FBDialogCompleted;
		FacebookManager.dialogFailedEvent += FBDialogFailed;
		FacebookAndroid.showDialog("stream.publish", parameters);
	}
	
	static void UnregisterFeedEvents() {
		FacebookManager.dialogCompletedWithUrlEvent -= FBDialogCompleted;
		FacebookManager.dialogFailedEvent -= FBDialogFailed;
	}
	
	static void FBDialogCompleted(string data) {
		// Either outcome handler removes both subscriptions, so only the first result of a dialog
		// reaches onPostFeedFinished.
		UnregisterFeedEvents();
		
		Debug.Log("Data " + data);
		
		if(onPostFeedFinished != null) onPostFeedFinished(true);
	}
	
	static void FBDialogFailed(P31Error error) {
		Debug.Log("Error " + error.ToString());
		UnregisterFeedEvents();
		
		if(onPostFeedFinished != null) onPostFeedFinished(false);
	}
}
