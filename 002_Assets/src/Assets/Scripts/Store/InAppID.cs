using System;

// One product of the store: its store id, the texts shown for it, its price once the store has told it, and what buying it gives.
public class InAppID
{
	public readonly string ProductId;
	public string Name;
	public string Display;
	public string Price = string.Empty;
	public Action OnBought;

	public InAppID(string productId)
	{
		ProductId = productId;
	}
}
