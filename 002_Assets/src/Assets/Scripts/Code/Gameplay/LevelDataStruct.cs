/*
 * Holds one level's grid layout and rules, and converts between an integer piece code and a piece
 * description. ParseRawDefinitions must run after PiecesRawDefinition is filled to build
 * PiecesDefinitions, and GetRawDefinitionFromInfo produces the same code from a live piece.
 * ToString prints each grid top row first, with columns from right to left.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

public class LevelDataStruct
{
	public int LevelNumber;
	
	#region Grid data
	
	public int GridWidth;
	public int GridHeight;
	
	public int NumberOfColorsEnabled;
	public bool[] SpawnersEnabled;
	public string[] PiecesRawDefinition;
	public List<int> TimeBonusRawDefinitions;
	
	public PieceDef[] PiecesDefinitions;
	public StaticHazards[] HazardData;
	public int[] PortalIDs;
	public PieceHazards[] PieceHazardData;
	
	public class PieceDef
	{
		public PieceObject.ePieceType PieceColor;
		public bool IsBomb;

		public bool IsLineRemover;
		public PieceObject.eLineRemoverDirection RemoverDirection;

		public bool IsColourRemover;
	}
	
	#endregion
	
	public WinConditions winConditions;
	public bool fixedColors;
	
	public override string ToString ()
	{
		StringBuilder sb = new StringBuilder();
		
		sb.AppendLine("LevelNumber:" + this.LevelNumber);
		sb.AppendLine("Colours:" + this.NumberOfColorsEnabled);
		sb.AppendLine("Fixed Colors:" + this.fixedColors);
		
		sb.AppendLine("Size:["+this.GridWidth+", "+this.GridHeight+"]");
		
		sb.Append("Spawners:");

		// SpawnersEnabled needs at least GridWidth entries; they are printed from the last column
		// down to column 0.
		for (int i = this.GridWidth - 1; i >= 0; i--)
		{
			sb.Append(this.SpawnersEnabled[i] + ", ");
		}
		
		sb.AppendLine();
		
		sb.AppendLine("Pieces:");
		for (int i = this.GridHeight - 1; i >= 0; i--)
		{
			for (int j = this.GridWidth - 1; j >= 0; j--)
			{
				// Cells are stored row by row, so with width 8 the cell at column 2, row 3 is
				// index 2 + 3 * 8 = 26.
				int index = j + i * this.GridWidth;
				string val = this.PiecesRawDefinition[index];
				
				// Only "x" and "-1" get their own markers; every other string, piece codes
				// included, prints as " o ".
				switch (val) {
				case "x":
					sb.Append("[ ]");
					break;
				case "-1":
					sb.Append(" - ");
					break;
				default:
					sb.Append(" o ");
					break;
				}
				
				sb.Append(",");
			}
			sb.AppendLine();
		}

		
		// Piece hazards are optional, but HazardData is printed below without a null check.
		if (this.PieceHazardData != null)
		{
			sb.AppendLine("Piece-Hazards:");
			for (int i = this.GridHeight - 1; i >= 0; i--)
			{
				for (int j = this.GridWidth - 1; j >= 0; j--)
				{
					int index = j + i * this.GridWidth;
					
					sb.Append(this.PieceHazardData[index] + ", ");
				}
				sb.AppendLine();
			}
			
		}
		
		
		sb.AppendLine("Hazards:");
		for (int i = this.GridHeight - 1; i >= 0; i--)
		{
			for (int j = this.GridWidth - 1; j >= 0; j--)
			{
				int index = j + i * this.GridWidth;
				
				sb.Append(this.HazardData[index] + ", ");
			}
			sb.AppendLine();
		}
		
		sb.AppendLine();
		sb.AppendLine("WinConditions: \n"+winConditions);

		return sb.ToString();
	}

	public void ParseRawDefinitions ()
	{
		this.PiecesDefinitions = new PieceDef[this.PiecesRawDefinition.Length];

		for (int i = 0; i < this.PiecesRawDefinition.Length; i++)
		{
			this.PiecesDefinitions[i] = GetDefinitionFromRaw(this.PiecesRawDefinition[i]);
		}
		   
	}
	
	
	/// <summary>
	/// Code is the color plus 6 for a bomb, 12 for a horizontal line remover or 18 for any other
	/// direction. A colour remover is always 24, whatever its color. A bomb is checked first, so it
	/// wins over the other flags; e.g. type 2 horizontal gives 14.
	/// </summary>
	public static int GetRawDefinitionFromInfo(PieceObject p)
	{
		PieceObject.ePieceType pType = p.PieceType;
		bool isBomb = p.isBomb;
		bool isLineRemover = p.isLineRemover;
		PieceObject.eLineRemoverDirection dir = p.direction;
		bool isColorRemover = p.isColorRemover;
		
		int val = (int)pType;
		
		if (isBomb)
		{
			val += 6;
		}
		else if (isLineRemover)
		{
			if (dir == PieceObject.eLineRemoverDirection.Horizontal)
			{
				val += 12;
			}
			else
			{
				val += 18;
			}
		}
		else if (isColorRemover)
		{
			val = 24;
		}
		
		return val;
	}
	
	public static PieceDef GetDefinitionFromRaw (string raw)
	{
		PieceDef def = new PieceDef ();
		
		int val;
		
		// Strings that are not integers, such as "x", give null, so PiecesDefinitions can hold
		// null entries.
		if (!int.TryParse (raw, out val))
			return null;
		
		def.IsBomb = false;
		def.IsLineRemover = false;
		def.RemoverDirection = PieceObject.eLineRemoverDirection.None;
		def.IsColourRemover = false;
		
		// 24 is tested first, since the >= 12 branch would otherwise read it as a line remover.
		if (val == 24)
		{
			def.IsColourRemover = true;
		}
		else if (val >= 12)
		{
			def.IsLineRemover = true;
			
			if (val >= 18)
			{
				def.RemoverDirection = PieceObject.eLineRemoverDirection.Vertical;
			}
			else
			{
				def.RemoverDirection = PieceObject.eLineRemoverDirection.Horizontal;
			}
		}
		else if (val >= 6)
		{
			def.IsBomb = true;
		}
		
		// Color is the remainder after removing the offset; e.g. 20 gives a vertical remover of
		// color 2, and 24 gives color 0. "-1" gives -1 with no flags set.
		def.PieceColor = (PieceObject.ePieceType)(val % 6);

		return def;
	}
}
