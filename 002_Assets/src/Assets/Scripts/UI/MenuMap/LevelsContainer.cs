/*
 * Keeps the map's level icons in an array indexed by level number minus one, along with each
 * icon's local height. UpdateNow rebuilds both from this object's children and copies the end
 * condition, mode, special flags and star scores from each level's saved data onto its icon;
 * AddLevelIcon places a single icon into its slot and refreshes its enabled state and stars.
 */
using System.Collections.Generic;
using UnityEngine;
using TorriRo;



[ExecuteInEditMode]
public class LevelsContainer : MonoBehaviour
{
    [SerializeField]
    MapLevelIcon[] AllLevelIcons;

    public List<float> LevelIconHeights = new List<float>();

	//returns null if index is out of bounds
    public MapLevelIcon GetMapLevelIconAtIndex(int index)
    {
        // Out-of-range indices return null rather than throwing.
        if (index < 0 || index >= AllLevelIcons.Length)
        {
            return null;
        }
        else
        {
            return AllLevelIcons[index];
        }
    }

    public MapLevelIcon[] GetAllLevelIcons()
    {
        // Returns the stored array itself, so edits to it change this container.
        return AllLevelIcons;
    }

    public void SetAllLevelIcons(MapLevelIcon[] allIcons)
    {
        AllLevelIcons = allIcons;
    }

    public void UpdateNow()
    {
        MapLevelIcon[] icons = gameObject.GetComponentsInChildren<MapLevelIcon>();
        // Sized by the child count, so a gap in numbering leaves a slot null and leaves the
        // highest levels unplaced; e.g. children numbered 1, 2 and 4 give three slots, with slot 2
        // null and level 4 dropped.
        AllLevelIcons = new MapLevelIcon[icons.Length];

        if (AllLevelIcons.Length != GameConstants.NumberOfLevels)
        {
            AVDebug.LogError("All Level Icons array size (" + AllLevelIcons.Length + ") doesn't match GameConstants.NumberOfLevels!");
        }

        LevelIconHeights = new List<float>();

        for (int thisLevel = 0; thisLevel < AllLevelIcons.Length; thisLevel++)
        {
            for (int i = 0; i < icons.Length; i++)
            {
                // The first child with the matching number wins; duplicates are skipped.
                if (icons[i].LevelNumber == thisLevel + 1)
                {
                    AllLevelIcons[thisLevel] = icons[i];
                    LevelDataStruct currentLevelData = GridSaving.LoadLevel(AllLevelIcons[thisLevel].LevelNumber);
                    // Without saved data, the icon keeps its current settings and boundaries.
                    if(currentLevelData != null)
                    {
                        AllLevelIcons[thisLevel].EndCondition = currentLevelData.winConditions.EndCondition;
                        AllLevelIcons[thisLevel].GameMode = currentLevelData.winConditions.GameMode;
                        AllLevelIcons[thisLevel].IsSandLevel = currentLevelData.winConditions.Options.RequiresAllSandRemoved;
                        AllLevelIcons[thisLevel].IsCampFireLevel = currentLevelData.winConditions.Options.RequiresAllCampFiresLit;
                        AllLevelIcons[thisLevel].StarBoundries[0] = currentLevelData.winConditions.TargetScores.OneStar;
                        AllLevelIcons[thisLevel].StarBoundries[1] = currentLevelData.winConditions.TargetScores.TwoStars;
                        AllLevelIcons[thisLevel].StarBoundries[2] = currentLevelData.winConditions.TargetScores.ThreeStars;
                    }

                    break;
                }
            }

            if (AllLevelIcons[thisLevel] == null)
            {
                AVDebug.LogError("LevelsContainer.Auto Add Level Icons. Level " + (thisLevel + 1)+" is missing!");
            }
            else
            {
                // Heights are added only for icons that were found, so after a missing level the
                // later heights sit one index earlier than their icons.
                LevelIconHeights.Add(AllLevelIcons[thisLevel].transform.localPosition.y);
            }
        }
    }

    public void AddLevelIcon(Transform iconTransform)
    {
        MapLevelIcon mapIcon = iconTransform.GetComponent<MapLevelIcon>();
        if (mapIcon != null)
        {
            iconTransform.parent = transform;
            // Requires the array to be sized already and LevelNumber to be between 1 and its
            // length; otherwise the indexing throws.
            AllLevelIcons[mapIcon.LevelNumber - 1] = mapIcon;
            // Enabled when the level is within saved progress; SetEnabled runs SetStars, so
            // GetStars below reads the fresh rating.
            mapIcon.SetEnabled(mapIcon.LevelNumber <= Singleton<GameData>.Instance.LevelProgress);
            Singleton<GameData>.Instance.UpdateStarsForLevel(mapIcon.LevelNumber, mapIcon.GetStars());
        }
    }
}
