/*
 * Builds a per-cell delay array for a board fill animation, picking one of nineteen patterns at
 * random on each call. Patterns map a cell's index, world position, or row and column to a share
 * of maxTime. The position patterns take the first cell as bottom-left and the last as top-right.
 * The grid patterns assume cellArray runs row by row from the bottom, with gridWidth cells per
 * row.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopulateAnimations
{
	/// <summary>
	/// NumberOfAnimations is a count, not a pattern; Random.Range's int overload excludes its upper
	/// bound, so it is never chosen.
	/// </summary>
	private enum ePopulateAnimationTypes
	{
		Scattered,
		SequentialIndex,
		ReverseSequentialIndex,
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
		BottomLeftToTopRight,
		BottomRightToTopLeft,
		TopLeftToBottomRight,
		TopRightToBottomLeft,
		CenterToOutside,
		OutsideToCenter,
		DualSpiralInwards,
		DualSpiralOutwards,
		SpiralInwards,
		SpiralOutwards,
		InterlockingHorizontalRows,
		InterlockingVerticalRows,
		NumberOfAnimations
	}

	/// <summary>
	/// Reads cellArray[i] for every i below indexCount, so the list must hold at least that many
	/// cells. The grid patterns index delayTimes through gridWidth and gridHeight, so they expect
	/// indexCount to equal gridWidth * gridHeight.
	/// </summary>
	public static float[] GetRandomAnimationDelayTimes(int indexCount, float maxTime, List<Cell> cellArray, int gridWidth, int gridHeight)
	{
		float[] delayTimes = new float[indexCount];
		
		ePopulateAnimationTypes randomAnim = (ePopulateAnimationTypes)Random.Range(0, (int)ePopulateAnimationTypes.NumberOfAnimations);
		
		// Example: corners at (-3,-2) and (3,2) give xSize 6, ySize 4 and a diagonal of about
		// 7.21.
		Vector2 bottomLeft = cellArray[0].transform.position;
		Vector2 topRight = cellArray[cellArray.Count - 1].transform.position;
		float xSize = topRight.x - bottomLeft.x;
		float ySize = topRight.y - bottomLeft.y;
		float diagonal = Vector2.Distance(bottomLeft, topRight);
		
		Debug.Log("Loading anim: " + randomAnim.ToString());
		
		switch(randomAnim)
		{
		case ePopulateAnimationTypes.Scattered :
			for(int i = 0; i < delayTimes.Length; i++)
			{
				// Each cell draws one of indexCount evenly spaced slots, so several cells can
				// share a delay. The highest possible delay is (indexCount-1)/indexCount of
				// maxTime.
				delayTimes[i] = (Random.Range(0, indexCount) / (float)indexCount) * maxTime;
			}
			break;
		case ePopulateAnimationTypes.SequentialIndex :
			for(int i = 0; i < delayTimes.Length; i++)
			{
				// Example: indexCount 10 and maxTime 2 give cell 3 a delay of 0.6 s; the last cell
				// gets 1.8 s, never the full maxTime.
				delayTimes[i] = (i / (float)indexCount) * maxTime;
			}
			break;
		case ePopulateAnimationTypes.ReverseSequentialIndex :
			for(int i = 0; i < delayTimes.Length; i++)
			{
				// The reverse of the above: cell 0 gets the full maxTime and the last cell gets
				// maxTime/indexCount.
				delayTimes[i] = maxTime - ((float)i / (float)indexCount) * maxTime;
			}
			break;
		case ePopulateAnimationTypes.LeftToRight :
			for(int i = 0; i < delayTimes.Length; i++)
			{
				// The delay grows with distance from the left edge. With xSize 6 and bottomLeft.x
				// -3, a cell at x 0 waits half of maxTime.
				delayTimes[i] = maxTime * ((cellArray[i].transform.position.x - bottomLeft.x) / xSize);
			}
			break;
		case ePopulateAnimationTypes.RightToLeft:
			for(int i = 0; i < delayTimes.Length; i++)
			{
				delayTimes[i] = maxTime - (maxTime * ((cellArray[i].transform.position.x - bottomLeft.x) / xSize));
			}
			break;
		case ePopulateAnimationTypes.BottomToTop :
			for(int i = 0; i < delayTimes.Length; i++)
			{
				delayTimes[i] = maxTime * ((cellArray[i].transform.position.y - bottomLeft.y) / ySize);
			}
			break;
		case ePopulateAnimationTypes.TopToBottom :
			for(int i = 0; i < delayTimes.Length; i++)
			{
				delayTimes[i] = maxTime - (maxTime * ((cellArray[i].transform.position.y - bottomLeft.y) / ySize));
			}
			break;
		case ePopulateAnimationTypes.BottomLeftToTopRight :
			for(int i = 0; i < delayTimes.Length; i++)
			{
				// Straight-line distance from the chosen corner is divided by the full diagonal.
				// The opposite corner therefore gets maxTime, and the other two corners get a
				// smaller share.
				delayTimes[i] = maxTime * (Vector2.Distance(new Vector2(cellArray[i].transform.position.x, cellArray[i].transform.position.y), bottomLeft) / diagonal);
			}
			break;
		case ePopulateAnimationTypes.BottomRightToTopLeft :
			// Bottom-right is the last cell of the first row; topLeft below is the first cell of
			// the top row.
			Vector2 bottomRight = new Vector2(cellArray[gridWidth-1].transform.position.x, cellArray[gridWidth-1].transform.position.y);
			for(int i = 0; i < delayTimes.Length; i++)
			{
				delayTimes[i] = maxTime * (Vector2.Distance(new Vector2(cellArray[i].transform.position.x, cellArray[i].transform.position.y), bottomRight) / diagonal);
			}
			break;
		case ePopulateAnimationTypes.TopLeftToBottomRight :
			Vector2 topLeft = new Vector2(cellArray[gridWidth * (gridHeight-1)].transform.position.x, cellArray[gridWidth * (gridHeight-1)].transform.position.y);
			for(int i = 0; i < delayTimes.Length; i++)
			{
				delayTimes[i] = maxTime * (Vector2.Distance(new Vector2(cellArray[i].transform.position.x, cellArray[i].transform.position.y), topLeft) / diagonal);
			}
			break;
		case ePopulateAnimationTypes.TopRightToBottomLeft :
			for(int i = 0; i < delayTimes.Length; i++)
			{
				delayTimes[i] = maxTime * (Vector2.Distance(new Vector2(cellArray[i].transform.position.x, cellArray[i].transform.position.y), topRight) / diagonal);
			}
			break;
		case ePopulateAnimationTypes.CenterToOutside :
			for(int i = 0; i < delayTimes.Length; i++)
			{
				// Distance is taken from the world origin, not from the grid's own midpoint, and
				// divided by half the diagonal. On a grid centred at the origin, the corners get
				// maxTime.
				delayTimes[i] = maxTime * (Vector2.Distance(new Vector2(cellArray[i].transform.position.x, cellArray[i].transform.position.y), Vector2.zero) / (diagonal * 0.5f));
			}
			break;
		case ePopulateAnimationTypes.OutsideToCenter :
			for(int i = 0; i < delayTimes.Length; i++)
			{
				delayTimes[i] = maxTime - (maxTime * (Vector2.Distance(new Vector2(cellArray[i].transform.position.x, cellArray[i].transform.position.y), Vector2.zero) / (diagonal * 0.5f)));
			}
			break;
		// Walks rings from the outside in, using animIndex as a rising counter. Each visited cell
		// also fills its mirror at Length-1-index, so the two ends of the array fill in step. A
		// slot is written only while it is still 0, and animIndex rises by the number of slots
		// written. Example: in a 4x4 grid with maxTime 1.6, cells 1 and 14 both get 0.2.
		case ePopulateAnimationTypes.DualSpiralInwards :
			int forIndex = 0;
			float animIndex = 0;
			
			int maxSize = gridWidth > gridHeight ? gridWidth : gridHeight;
			
			while(forIndex < maxSize)
			{
				for(int x = forIndex; x < gridWidth - forIndex; x++)
				{
					int tempIndex = x + (forIndex * gridWidth);
					int loopIndex = 0;
					
					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime * (animIndex / delayTimes.Length);
						loopIndex++;
					}
					
					if(delayTimes[delayTimes.Length - tempIndex - 1] == 0)
					{
						delayTimes[delayTimes.Length - tempIndex - 1] = maxTime * (animIndex / delayTimes.Length);
						loopIndex++;
					}
					
					animIndex += loopIndex;
				}
				
				forIndex++;
				
				
				for(int y = forIndex; y < gridHeight - forIndex; y++)
				{
					// Once forIndex has been incremented, gridWidth - forIndex is the right-hand
					// column of the ring just walked.
					int tempIndex = (y * gridWidth) + gridWidth - forIndex;
					int loopIndex = 0;
					
					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime * (animIndex / delayTimes.Length);
						loopIndex++;
					}
					
					if(delayTimes[delayTimes.Length - tempIndex - 1] == 0)
					{
						delayTimes[delayTimes.Length - tempIndex - 1] = maxTime * (animIndex / delayTimes.Length);
						loopIndex++;
					}
					
					animIndex += loopIndex;
				}
			}
			break;
		// Follows the same paired ring walk, but delays count down from maxTime, so the outer ring
		// appears last.
		case ePopulateAnimationTypes.DualSpiralOutwards :
			int forIndex2 = 0;
			float animIndex2 = 0;
			
			int maxSize2 = gridWidth > gridHeight ? gridWidth : gridHeight;
			
			while(forIndex2 < maxSize2)
			{
				for(int x = forIndex2; x < gridWidth - forIndex2; x++)
				{
					int tempIndex = x + (forIndex2 * gridWidth);
					int loopIndex = 0;
					
					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime - (maxTime * (animIndex2 / delayTimes.Length));
						loopIndex++;
					}
					
					if(delayTimes[delayTimes.Length - tempIndex - 1] == 0)
					{
						delayTimes[delayTimes.Length - tempIndex - 1] = maxTime - (maxTime * (animIndex2 / delayTimes.Length));
						loopIndex++;
					}
					
					animIndex2 += loopIndex;
				}
				
				forIndex2++;
				
				
				for(int y = forIndex2; y < gridHeight - forIndex2; y++)
				{
					int tempIndex = (y * gridWidth) + gridWidth - forIndex2;
					int loopIndex = 0;
					
					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime - (maxTime * (animIndex2 / delayTimes.Length));
						loopIndex++;
					}
					
					if(delayTimes[delayTimes.Length - tempIndex - 1] == 0)
					{
						delayTimes[delayTimes.Length - tempIndex - 1] = maxTime - (maxTime * (animIndex2 / delayTimes.Length));
						loopIndex++;
					}
					
					animIndex2 += loopIndex;
				}
			}
			break;
		// Traces a single spiral. Each ring runs along its bottom row left to right, up its right
		// column, right to left along its top row, then down its left column. animIndex3 counts
		// every newly filled cell. Example: a 3x3 grid with maxTime 0.9 fills cells
		// 0,1,2,5,8,7,6,3,4 at 0.0 to 0.8 s in 0.1 s steps.
		case ePopulateAnimationTypes.SpiralInwards :
			int forIndex3 = 0;
			float animIndex3 = 0;
			
			int maxSize3 = gridWidth > gridHeight ? gridWidth : gridHeight;
			
			while(forIndex3 < maxSize3)
			{
				for(int x = forIndex3; x < gridWidth - forIndex3; x++)
				{
					int tempIndex = x + (forIndex3 * gridWidth);

					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime * (animIndex3 / delayTimes.Length);
						animIndex3++;
					}

				}
				
				for(int y = forIndex3 + 1; y < gridHeight - forIndex3; y++)
				{
					int tempIndex = (y * gridWidth) + gridWidth - forIndex3 - 1;

					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime * (animIndex3 / delayTimes.Length);
							animIndex3++;
					}
					
				}
				
				for(int x = forIndex3 + 1; x < gridWidth - forIndex3 - 1; x++)
				{
					// For ring forIndex3, this is row gridHeight-forIndex3-1, read from column
					// gridWidth-2-forIndex3 down to forIndex3+1.
					int tempIndex = ((gridHeight - forIndex3) * gridWidth) - x - 1;
	
					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime * (animIndex3 / delayTimes.Length);
						animIndex3++;
					}
					
				}
				
				for(int y = forIndex3 + 1; y < gridHeight - forIndex3; y++)
				{
					// For ring forIndex3, this is column forIndex3, going down from the top row of
					// the ring.
					int tempIndex = (gridWidth * (gridHeight - y)) + forIndex3;

					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime * (animIndex3 / delayTimes.Length);
						animIndex3++;
					}
					
				}
				
				forIndex3++;
			}
			break;
		// Follows the same spiral walk with delays counting down from maxTime, so the centre
		// appears first; in the 3x3 example it gets 0.1 s.
		case ePopulateAnimationTypes.SpiralOutwards :
			int forIndex4 = 0;
			float animIndex4 = 0;
			
			int maxSize4 = gridWidth > gridHeight ? gridWidth : gridHeight;
			
			while(forIndex4 < maxSize4)
			{
				for(int x = forIndex4; x < gridWidth - forIndex4; x++)
				{
					int tempIndex = x + (forIndex4 * gridWidth);

					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime - (maxTime * (animIndex4 / delayTimes.Length));
						animIndex4++;
					}

				}
				
				for(int y = forIndex4 + 1; y < gridHeight - forIndex4; y++)
				{
					int tempIndex = (y * gridWidth) + gridWidth - forIndex4 - 1;
					
					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime - (maxTime * (animIndex4 / delayTimes.Length));
						animIndex4++;
					}
					
				}
				
				for(int x = forIndex4 + 1; x < gridWidth - forIndex4 - 1; x++)
				{
					int tempIndex = ((gridHeight - forIndex4) * gridWidth) - x - 1;

					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime - (maxTime * (animIndex4 / delayTimes.Length));
						animIndex4++;
					}
					
				}
				
				for(int y = forIndex4 + 1; y < gridHeight - forIndex4; y++)
				{
					int tempIndex = (gridWidth * (gridHeight - y)) + forIndex4;

					if(delayTimes[tempIndex] == 0)
					{
						delayTimes[tempIndex] = maxTime - (maxTime * (animIndex4 / delayTimes.Length));
						animIndex4++;
					}
					
				}
				
				forIndex4++;
			}
			break;
		// Even rows sweep left to right and odd rows right to left. Example: with gridWidth 4 and
		// maxTime 1, column 1 gets 0.25 s in an even row and 0.75 s in an odd row.
		case ePopulateAnimationTypes.InterlockingHorizontalRows :
			for(int y = 0; y < gridHeight; y++)
			{
				for(int x = 0; x < gridWidth; x++)
				{
					if(y % 2 == 0)
					{
						delayTimes[(y * gridWidth) + x] = maxTime * ((float)x / (float)gridWidth);
					}
					else
					{
						delayTimes[(y * gridWidth) + x] = maxTime - (maxTime * ((float)x / (float)gridWidth));
					}
				}
			}
			break;
		// Works like the row pattern but by column: even columns fill bottom to top and odd
		// columns top to bottom.
		case ePopulateAnimationTypes.InterlockingVerticalRows :
			for(int x = 0; x < gridWidth; x++)
			{
				for(int y = 0; y < gridHeight; y++)
				{
					if(x % 2 == 0)
					{
						delayTimes[x + (y * gridWidth)] = maxTime * ((float)y / (float)gridHeight);
					}
					else
					{
						delayTimes[x + (y * gridWidth)] = maxTime - (maxTime * ((float)y / (float)gridHeight));
					}
				}
			}
			break;
		}
		
		// Entries that no branch writes keep 0, the default for a new float array.
		return delayTimes;
	}


}
