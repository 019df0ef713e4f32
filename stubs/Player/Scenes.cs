// Stand-in for the Unity player's scenes: the objects the game's two scenes hold, built as the scene files would hold them.
using System;
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		EngineHost.RegisterScene(0, Loading);
		EngineHost.RegisterScene(1, Game);
	}

	// Scene 0: MainMenuLoader starts the services, then loads scene 1.
	static void Loading()
	{
		GameObject loader = Add(null, "MainMenuLoader", typeof(MainMenuLoader));
		loader.GetComponent<MainMenuLoader>().backgroundStretch = Add(loader, "Background", typeof(StretchBackground)).GetComponent<StretchBackground>();
		EngineHost.Deserialize(loader);
	}

	// Scene 1: the menus start with the title screen; the level's managers, cameras and server link wait here.
	static void Game()
	{
		GameObject camera = Add(null, "Main Camera", typeof(Camera), typeof(tk2dCamera));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 0f, -10f);

		GameObject title = Place("Prefabs/Menus/TitleScreen");

		GameObject menus = Add(null, "MenuManager", typeof(MenuManager));
		MenuManager manager = menus.GetComponent<MenuManager>();
		manager.UICamera = camera.GetComponent<Camera>();
		manager.StartMenu = title.GetComponent<BaseMenu>();
		manager.BackgroundSprite = Add(menus, "BackgroundSprite", typeof(tk2dSprite));
		manager.BlackScreen = Add(menus, "BlackScreen", typeof(tk2dSprite)).GetComponent<tk2dSprite>();
		manager.BlackScreen.gameObject.SetActive(false);
		EngineHost.Deserialize(menus);

		GameObject server = Add(null, "ServerInterface", typeof(ServerInterface));
		server.GetComponent<ServerInterface>().indicator = Add(server, "ServerActivityIndicator", typeof(ServerActivityIndicator), typeof(tk2dCameraAnchor)).GetComponent<ServerActivityIndicator>();
		EngineHost.Deserialize(server);

		// The grid is drawn by its own camera, shown while a level plays
		GameObject grid = Add(null, "GridCameraContainer", typeof(GridCameraContainer));
		GridCameraContainer container = grid.GetComponent<GridCameraContainer>();
		container.CameraRotator = Add(grid, "CameraRotator");
		container.GridCamera = Add(container.CameraRotator, "GridCamera", typeof(Camera), typeof(tk2dCamera)).GetComponent<tk2dCamera>();
		container.GridCamera.transform.localPosition = new Vector3(0f, 0f, -10f);
		container.GridCameraBackground = Add(grid, "GridCameraBackground", typeof(tk2dSprite));
		container.CameraRotator.SetActive(false);
		container.GridCameraBackground.SetActive(false);
		EngineHost.Deserialize(grid);

		GameObject score = Add(null, "ScoreManager", typeof(ScoreManager));
		score.GetComponent<ScoreManager>().scoreLabelPrefab = Resources.Load<tk2dTextMesh>("Prefabs/GameComponents/ScoreLabel");
		EngineHost.Deserialize(score);

		Place("Prefabs/Managers/ParticleManager");
	}

	// A prefab placed in the scene keeps its own name
	static GameObject Place(string path)
	{
		GameObject placed = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(path));
		placed.name = placed.name.Replace("(Clone)", "");
		return placed;
	}

	static GameObject Add(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent.transform;
		foreach (Type type in components)
			go.AddComponent(type);
		return go;
	}
}
