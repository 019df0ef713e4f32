using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorriRo
{
	// A Facebook user who plays the game (a friend or the player), with the best score known for each level key.
	public class AVFacebookFriend
	{
		public string ID { get; private set; }
		public string Name { get; private set; }
		public Dictionary<string, int> LeaderboardScores { get; private set; }
		public Texture2D ProfilePicture { get; private set; }

		// Raised when a picture that was not there arrives (the pictures here are there from the start).
		public Action<Texture2D> OnProfilePictureDownloaded;

		public AVFacebookFriend(string id, string name)
		{
			ID = id;
			Name = name;
			LeaderboardScores = new Dictionary<string, int>();
			// No download here: a blank placeholder picture.
			ProfilePicture = (Texture2D)Resources.Load("facebook-silhouette", typeof(Texture2D));
		}
	}
}
