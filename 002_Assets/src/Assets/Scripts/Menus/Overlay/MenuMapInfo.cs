/*
 * Pages through an inspector-assigned set of info pages with previous and next buttons. Page
 * numbers are 1-based. Each show resets to page 1.
 */
using UnityEngine;
using TorriRo;

public class MenuMapInfo : BaseSubMenu 
{
	public AVtk2dButton CloseButton;
	public AVtk2dButton LastPageButton;
	public AVtk2dButton NextPageButton;
	public tk2dTextMesh PageNumber;
	public GameObject[] Pages;
	
	private int currentPageNumber = 1;

	public override void OnInitialize () 
	{
		CloseButton.UIItem.OnClick += () => 
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			CloseSubMenu();
		};
		
		LastPageButton.UIItem.OnClick += PreviousPage;
		NextPageButton.UIItem.OnClick += NextPage;
	}
	
	public override void OnShow(BaseMenu parent, float delay, System.Action onShowAction = null)
	{
		base.OnShow (parent, delay, onShowAction);
		
		ShowPageNumber(1);
	}

	private void NextPage()
	{
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
		
		ShowPageNumber(currentPageNumber + 1);
	}
	
	private void PreviousPage()
	{
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
		
		ShowPageNumber(currentPageNumber - 1);
	}
	
	private void ShowPageNumber(int pageNumber)
	{
		// Out-of-range requests are ignored, so next on the last page and previous on page 1 do
		// nothing; with an empty Pages array even page 1 is ignored.
		if(pageNumber > Pages.Length || pageNumber <= 0) 
			return;
		
		currentPageNumber = pageNumber;
		
		// With 3 pages, showing page 3 writes "3/3", keeps the previous button and hides the next
		// button.
		PageNumber.text = currentPageNumber + "/" + Pages.Length;
		
		bool shouldShowLastButton = currentPageNumber > 1;
		bool shouldShowNextButton = currentPageNumber != Pages.Length; 
		
		// Only changes active state when it differs.
		if(LastPageButton.gameObject.activeSelf != shouldShowLastButton)
		{
			LastPageButton.gameObject.SetActive(shouldShowLastButton);
		}
		
		if(NextPageButton.gameObject.activeSelf != shouldShowNextButton)
		{
			NextPageButton.gameObject.SetActive(shouldShowNextButton);
		}
		
		// Hides every page, then shows the single page at index pageNumber - 1.
		foreach(GameObject page in Pages)
		{
			page.SetActive(false);
		}
		
		Pages[currentPageNumber - 1].SetActive(true);
	}
}
