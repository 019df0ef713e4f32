/*
 * Builds the decorative border pieces around the playable part of the grid. AddBorderToGrid first
 * removes every child of this object. It then visits each grid cell through GridManager.Instance
 * and reads the adjacent-space flags on the cell's BackgroundCell. From those flags it spawns
 * straight edges and convex corners around enabled cells, and concave corners on disabled cells.
 * Every spawned piece is parented here, which is how the next rebuild finds and removes it. Start
 * loads the three prefabs from Resources, and AddBorderToGrid calls Start itself if that has not
 * happened yet.
 */
using UnityEngine;

public class BorderGenerator : MonoBehaviour 
{
	/// <summary>
	/// Extra outward shift, in world units, added to half a cell's width or height so a straight
	/// edge sits just outside the cell; with a cell 1 unit wide, a left edge lands 0.5 + 0.13 =
	/// 0.63 left of the cell centre.
	/// </summary>
	private const float straightBorderPositionOffset = 0.13f;
	/// <summary>
	/// Offset on each axis from a cell centre to a convex corner piece, so a top-right corner sits
	/// at (+0.53, +0.53).
	/// </summary>
	private const float convexBorderPositionOffset = 0.53f;
	/// <summary>
	/// Same per-axis offset for the concave corner pieces placed on disabled cells, e.g.
	/// bottom-left at (-0.39, -0.39).
	/// </summary>
	private const float concaveBorderPositionOffset = 0.39f;
	/// <summary>
	/// These prefab fields are overwritten by the Resources loads in Start.
	/// </summary>
	public GameObject EdgeStraightPrefab;
	public GameObject EdgeConvexPrefab;
	public GameObject EdgeConcavePrefab;
	
	/// <summary>
	/// Lets AddBorderToGrid load the prefabs when it is called before Unity has run Start; Start
	/// does not check this flag, so Unity's own call loads them again.
	/// </summary>
	private bool hasStarted;

	// Use this for initialization
	void Start () 
	{
		hasStarted = true;
		// The 'as' cast leaves the field null if nothing loads as a GameObject at that path.
		EdgeStraightPrefab = Resources.Load ("Prefabs/Boarder/Edge-Straight")as GameObject;
		EdgeConvexPrefab = Resources.Load ("Prefabs/Boarder/Edge-Corner-Convex")as GameObject;
		EdgeConcavePrefab = Resources.Load ("Prefabs/Boarder/Edge-Corner-Concave")as GameObject;

	}

	/// <summary>
	/// Rebuilds the whole border: width and height are grid cell counts, and every (w, h) in that
	/// range must resolve through GridManager.Instance to a cell with a BackgroundCell. Earlier
	/// pieces are cleared first, so calling this again after cells change replaces the border
	/// instead of stacking a second one.
	/// </summary>
	public void AddBorderToGrid(int GridWidth, int GridHeight)
	{
		if(!hasStarted)
		{
			Start();
		}
		
		// The count is read once and child 0 is destroyed on each pass; DestroyImmediate detaches
		// it at once so the next child moves to index 0, whereas deferred Destroy would return the
		// same child every time. All children go, including any not spawned here.
		for(int end = transform.childCount, current = 0; current < end; current ++)
		{
			DestroyImmediate(transform.GetChild(0).gameObject);
		}
		for(int h = 0; h < GridHeight; h++)
		{
			for(int w = 0; w < GridWidth; w++)
			{
				BackgroundCell backgroundCell = GridManager.Instance.GetCellForCoordinates(w, h).BackgroundCell;
				// Flags mark neighbouring positions counted as space; CreateBackgroundCell sets
				// the three outward flags on each grid edge at creation, so boundary cells start
				// out bordering space there.
				BackgroundCell.eAdjacentSpace cellAdjacentSpaces = backgroundCell.GetAdjacentSpaces();
				
				if(backgroundCell.CellIsEnabled == true)
				{
					// No flags means the cell is enclosed on all eight sides and gets nothing.
					// Each straight wall needs one side and the diagonal beside it to be space
					// while a neighbouring side is not; a left wall needs Left and TopLeft set
					// with Top clear.
					if(cellAdjacentSpaces != 0)
					{
						//has a <space> besides it
						//the space <space> is blocked <thus has a wall here>						
						bool hasLeftWall = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Top) == 0
											&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Left) > 0
											&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.TopLeft) > 0;
						// Top wall needs Top and TopRight set with Right clear; the right wall
						// needs Right and TopRight with Top clear, and the bottom wall needs
						// Bottom and BottomRight with Right clear.
						bool hasTopWall = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Right) == 0
											&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Top) > 0
											&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.TopRight) > 0;
						bool hasRightWall = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Top) == 0
											&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Right) > 0
											&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.TopRight) > 0;
						bool hasBottomWall = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Right) == 0
											&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Bottom) > 0
											&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.BottomRight) > 0;	
				
						// Convex corners need both sides and the diagonal between them to be
						// space, as at an outer grid corner; an enabled cell at (0, 0) gets a
						// bottom-left one from the flags CreateBackgroundCell adds.
						bool hasConvexCornerBottomLeft = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.BottomLeft) > 0
													&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Bottom) > 0
													&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Left) > 0;
						bool hasConvexCornerTopLeft = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.TopLeft) > 0
													&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Top) > 0
													&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Left) > 0;
						bool hasConvexCornerBottomRight = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.BottomRight) > 0
													&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Bottom) > 0
													&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Right) > 0;
						bool hasConvexCornerTopRight = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.TopRight) > 0
													&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Top) > 0
													&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Right) > 0;
						
						// Each piece takes the cell's world x and y with z reset to 0, then adds
						// an offset; straight edges sit at z 0.02 and corners at 0.01, so the two
						// kinds never share a depth.
						if(hasLeftWall == true)
						{
							GameObject spawnedObject = Instantiate(EdgeStraightPrefab);
							// For a left wall, x is half the width plus the margin and y is half
							// the height, so the piece is anchored near the cell's upper-left
							// corner, pushed 0.13 outward.
							float width = backgroundCell.GetWidth() * 0.5f + BorderGenerator.straightBorderPositionOffset;
							float height = backgroundCell.GetHeight() * 0.5f;
							spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(-width, height, 0.02f);
							// Parenting here is what lets the clearing loop remove the piece on
							// the next rebuild; assigning parent keeps the world position just
							// set.
							spawnedObject.transform.parent = gameObject.transform;
							// One straight prefab serves all four sides: the top edge uses it
							// unrotated, the left edge turns it 90 degrees about z, the bottom
							// edge 180 and the right edge 270.
							spawnedObject.transform.Rotate(new Vector3(0,0,90));
						}
						if(hasTopWall == true)
						{
							GameObject spawnedObject = Instantiate(EdgeStraightPrefab);
							float width = backgroundCell.GetWidth() * 0.5f;
							float height = backgroundCell.GetHeight() * 0.5f + BorderGenerator.straightBorderPositionOffset;
							spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(width,height,0.02f);
							spawnedObject.transform.parent = gameObject.transform;
						}
						if(hasRightWall == true)
						{
							GameObject spawnedObject = Instantiate(EdgeStraightPrefab);
							float width = backgroundCell.GetWidth() * 0.5f + BorderGenerator.straightBorderPositionOffset;
							float height = backgroundCell.GetHeight() * 0.5f;
							spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(width,height,0.02f);
							spawnedObject.transform.parent = gameObject.transform;
							spawnedObject.transform.Rotate(new Vector3(0,0,90 * 3));
						}
						if(hasBottomWall == true)
						{
							GameObject spawnedObject = Instantiate(EdgeStraightPrefab);
							float width = backgroundCell.GetWidth() * 0.5f;
							float height = backgroundCell.GetHeight() * 0.5f + BorderGenerator.straightBorderPositionOffset;
							spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(width,-height,0.02f);
							spawnedObject.transform.parent = gameObject.transform;
							spawnedObject.transform.Rotate(new Vector3(0,0,90*2));
						}			
			
						if(hasConvexCornerBottomLeft == true)
						{
							// Convex corners follow the same scheme: top-left is unrotated,
							// bottom-left 90, bottom-right 180 and top-right 270 degrees.
							GameObject spawnedObject = Instantiate (EdgeConvexPrefab);
							spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(-BorderGenerator.convexBorderPositionOffset, -BorderGenerator.convexBorderPositionOffset, 0.01f);
							spawnedObject.transform.parent = gameObject.transform;
							spawnedObject.transform.Rotate(new Vector3(0,0,90));
						}
						if(hasConvexCornerTopLeft == true)
						{
							GameObject spawnedObject = Instantiate (EdgeConvexPrefab);
							spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(-BorderGenerator.convexBorderPositionOffset, BorderGenerator.convexBorderPositionOffset, 0.01f);
							spawnedObject.transform.parent = gameObject.transform;
						}
						if(hasConvexCornerBottomRight == true)
						{
							GameObject spawnedObject = Instantiate (EdgeConvexPrefab);
							spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(BorderGenerator.convexBorderPositionOffset, -BorderGenerator.convexBorderPositionOffset, 0.01f);
							spawnedObject.transform.parent = gameObject.transform;
							spawnedObject.transform.Rotate(new Vector3(0,0,90*2));
						}
						if(hasConvexCornerTopRight == true)
						{
							GameObject spawnedObject = Instantiate (EdgeConvexPrefab);
							spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(BorderGenerator.convexBorderPositionOffset, BorderGenerator.convexBorderPositionOffset, 0.01f);
							spawnedObject.transform.parent = gameObject.transform;
							spawnedObject.transform.Rotate(new Vector3(0,0,90*3));
						}
					}
				}
				else //cell is disabled
				{
					// A disabled cell gets a concave piece at each corner where neither of the two
					// sides meeting there is flagged as space; a disabled cell with no flags gets
					// all four.
					bool hasIncorrectCornerBottomLeft = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Bottom) == 0
												&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Left) == 0;
					bool hasIncorrectCornerTopLeft = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Top) == 0
												&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Left) == 0;
					bool hasIncorrectCornerBottomRight = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Bottom) == 0
												&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Right) == 0;
					bool hasIncorrectCornerTopRight = (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Top) == 0
												&& (cellAdjacentSpaces & BackgroundCell.eAdjacentSpace.Right) == 0;
					
					if(hasIncorrectCornerBottomLeft == true)
					{
						// Concave rotations are bottom-right unrotated, top-right 90, top-left 180
						// and bottom-left 270 degrees.
						GameObject spawnedObject = Instantiate (EdgeConcavePrefab);
						spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(-BorderGenerator.concaveBorderPositionOffset, -BorderGenerator.concaveBorderPositionOffset, 0.01f);
						spawnedObject.transform.parent = gameObject.transform;
						spawnedObject.transform.Rotate(new Vector3(0,0,90*3));
					}
					if(hasIncorrectCornerTopLeft == true)
					{
						GameObject spawnedObject = Instantiate (EdgeConcavePrefab);
						spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(-BorderGenerator.concaveBorderPositionOffset, BorderGenerator.concaveBorderPositionOffset, 0.01f);
						spawnedObject.transform.parent = gameObject.transform;
						spawnedObject.transform.Rotate(new Vector3(0,0,90*2));

					}
					if(hasIncorrectCornerBottomRight == true)
					{
						GameObject spawnedObject = Instantiate (EdgeConcavePrefab);
						spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(BorderGenerator.concaveBorderPositionOffset, -BorderGenerator.concaveBorderPositionOffset, 0.01f);
						spawnedObject.transform.parent = gameObject.transform;
					}
					if(hasIncorrectCornerTopRight == true)
					{
						GameObject spawnedObject = Instantiate (EdgeConcavePrefab);
						spawnedObject.transform.position = new Vector3(backgroundCell.transform.position.x, backgroundCell.transform.position.y, 0) + new Vector3(BorderGenerator.concaveBorderPositionOffset, BorderGenerator.concaveBorderPositionOffset, 0.01f);
						spawnedObject.transform.parent = gameObject.transform;
						spawnedObject.transform.Rotate(new Vector3(0,0,90));
					}
				}
			}
		}
		
	}
}
