/*
 * Shows and hides a set of shop objects together, starting hidden; isOpen records the current
 * state so each OpenAndCloseShop call switches to the other one.
 */
using UnityEngine;

public partial class ShopButton : MonoBehaviour
{
	public GameObject[] GameShopObjects;
	private bool isOpen = false;
	void Start()
	{
		SetGameShopObjectState(false);
	}

	public void OpenAndCloseShop()
	{
		if (!isOpen)
		{
			SetGameShopObjectState(true);
			isOpen = true;
		}
		else
		{
			SetGameShopObjectState(false);
			isOpen = false;
		}
	}

	public void SetGameShopObjectState(bool state)
	{
		foreach (GameObject gameShopObject in GameShopObjects)
		{
			gameShopObject.SetActive(state);
		}
	}
}
