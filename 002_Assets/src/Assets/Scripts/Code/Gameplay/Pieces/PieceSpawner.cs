/*
 * Drives a spawner sprite that doubles as a toggle button. Init caches the tk2d sprite, adds a
 * BoxCollider and an AVtk2dButton whose click flips SpawnerEnabled, and hides the renderer.
 */
using UnityEngine;
using XMLDatabaseManager;
using TorriRo;

public class PieceSpawner : MonoBehaviour
{
	private tk2dSprite spawnerSprite;
    private bool m_SpawnerEnabled = true;

    public bool SpawnerEnabled{get {return m_SpawnerEnabled;}}

    public void Init()
    {
		spawnerSprite = GetComponent<tk2dSprite>();

		AddCollider();
		SetSpawnerVisible(false);
		
	}

    private void AddCollider()
    {        
        // Add a UI button
        gameObject.AddComponent<BoxCollider>();
        AVtk2dButton button = gameObject.AddComponent<AVtk2dButton>();

        button.UIItem.OnClick += () => ToggleSpawnerEnabled();      
    }

    private void ToggleSpawnerEnabled()
    {
        SetSpawnerEnabled(!m_SpawnerEnabled);
    }

    /// <summary>
    /// Tints the cached sprite dark red when enabled and near black when not, so Init must run
    /// first. The flag starts true, but no colour is applied until this is called.
    /// </summary>
    public void SetSpawnerEnabled(bool enabled)
    {
        m_SpawnerEnabled = enabled;
        if (enabled)
        {
            spawnerSprite.color = new Color(0.5f, 0.1f, 0.1f);
        }
        else
        {
            spawnerSprite.color = new Color(0.1f, 0.1f, 0.1f);
        }
    }
	
	public void SetSpawnerVisible(bool visible)
	{
		gameObject.renderer.enabled = visible;
	}
}
