/// <summary>
/// Picture URLs for feed posts: the studio's page draws the board from the query.
/// </summary>
public static class ScreenshotsMaker {

	public static string GetURLForBoard(Board board) {
		return ServerData.FACEBOOK_REDIRECT_URL + "board.php?w=" + board.width + "&h=" + board.height
			+ "&b=" + System.Uri.EscapeDataString(board.HashKey());
	}
}
