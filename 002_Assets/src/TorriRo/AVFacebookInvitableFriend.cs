namespace TorriRo
{
	// A friend who can be sent a request: one who does not play yet (with a picture URL), or a playing friend.
	public class AVFacebookInvitableFriend
	{
		public string Id { get; private set; }
		public string Name { get; private set; }
		public string ImageUrl { get; private set; }
		public bool userIsPlaying { get; private set; }

		public AVFacebookInvitableFriend(string id, string name, string imageUrl)
		{
			Id = id;
			Name = name;
			ImageUrl = imageUrl;
			userIsPlaying = false;
		}

		public AVFacebookInvitableFriend(AVFacebookFriend friend)
		{
			Id = friend.ID;
			Name = friend.Name;
			ImageUrl = string.Empty;
			userIsPlaying = true;
		}
	}
}
