/*
 * Keeps exactly one entry of Pages active and deactivates the rest. It shows and hides the menu
 * through Animator triggers, and next and previous wrap around both ends.
 */
using UnityEngine;

public class MenuControl : MonoBehaviour {
	
	public MenuPage[] Pages;

	private int currPageIndex;

	private Animator menuAnimatorRef;

	void Start() {
		menuAnimatorRef = GetComponent<Animator>();
		// Use first page.
		currPageIndex = 0;
		ActivatePage(currPageIndex);
	}
	
	public int GetCurrPage() {
		return currPageIndex;
	}
	
	public void ShowMenu(bool show) {
		if (show) {
			menuAnimatorRef.SetTrigger("Menu-On");
		} else {
			menuAnimatorRef.SetTrigger("Menu-Off");
		}
	}
	
	public void GoToNextPage() {
		GoToPage(currPageIndex + 1);
	}
	
	public void GoToPrevPage() {
		GoToPage(currPageIndex - 1);
	}
	
	public void GoToPage(int pageIndex) {
		int validIndex = ValidatePageIndex(pageIndex);
		currPageIndex = validIndex;
		ActivatePage(currPageIndex);
	}
	
	private void ActivatePage(int index) {
		currPageIndex = index;
		int numPages = Pages.Length;
		
		// Hide all pages, except current page.
		for (int i = 0; i < numPages; i++) {
			if (i != currPageIndex) {
				Pages[i].Deactivate();
			}
		}
		
		Pages[currPageIndex].Activate();
	}
	
	private int ValidatePageIndex(int index) {
		int numPages = Pages.Length;
		
		// Negative indexes are raised by whole page counts, then the modulo wraps high ones: with
		// 3 pages, -1 becomes 2 and 3 becomes 0.
		while (index < 0) {
			index += numPages;
		}
		return index % numPages;
	}
}
