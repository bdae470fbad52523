using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Global Data", menuName = "Data/Global")]
public class GlobalData : ScriptableObject
{
	[Serializable]
	public class TextItem
	{
		public string Key;
		[Multiline]
		public string[] Texts;
		/// <summary>
		/// The language value is used as the array index; an index past the end falls back to the
		/// first text.
		/// </summary>
		public string GetText(PictureComposerData.Language Language)
		{
			//
			// Get index
			int SelectedIndex = (int)Language;
			//
			// Check for null or empty
			if ((this.Texts == null) || (this.Texts.Length == 0))
			{
				return string.Empty;
			}
			//
			// Check for out of bounds
			if (SelectedIndex >= this.Texts.Length)
			{
				// Return default text
				return this.Texts[0];
			}
			//
			// Get text
			return this.Texts[SelectedIndex];
		}
	}
	public TextItem[] TextItems;
	private Dictionary<string, TextItem> m_TextItems;

	/// <summary>
	/// The lookup table is built on first use from TextItems, and changes to TextItems after that
	/// are not picked up. For duplicate keys, the first item wins.
	/// </summary>
	public string GetText(string Key, PictureComposerData.Language Language)
	{
		//
		// Check localized elements
		if (this.m_TextItems == null)
		{
			//
			// Create dictionary
			this.m_TextItems = new Dictionary<string, TextItem>();
			//
			// Check all items
			if (this.TextItems != null)
			{
				//
				// Add items to dictionary
				foreach (TextItem Item in this.TextItems)
				{
					//
					// Check duplication
					if (!this.m_TextItems.ContainsKey(Item.Key))
					{
						// Add new item
						this.m_TextItems.Add(Item.Key, Item);
					}
				}
			}
		}
		//
		// Get key text
		TextItem Value;
		// Unknown, null or empty keys give an empty string, not an error.
		if ((string.IsNullOrEmpty(Key)) || (!this.m_TextItems.TryGetValue(Key, out Value)))
		{
			// Not found
			return string.Empty;
		}
		//
		// Get localized text
		return Value.GetText(Language);
	}
}
