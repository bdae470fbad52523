using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraDirectDraw : MonoBehaviour
{
	/// <summary>
	/// Per-layer state: one pixel offset applied to every item in the layer, and draw lists grouped
	/// by key.
	/// </summary>
	private class LayerData
	{
		public Vector2 PixelDisplacement;
		public Dictionary<string, List<IToDraw>> ItemsToDraw;

		public LayerData()
		{
			this.PixelDisplacement = Vector2.zero;
			this.ItemsToDraw = new Dictionary<string, List<IToDraw>>();
		}
	}
	/// <summary>
	/// Lowest possible key, so the sorted layer map always draws this layer before any other.
	/// </summary>
	public const int ShadowLayer = int.MinValue;

	public Material DefaultMaterial;
	private Camera m_Camera;
	/// <summary>
	/// Sorted by layer number, so lower layers render first and higher layers paint over them;
	/// stays null until the first AddDraw.
	/// </summary>
	private SortedDictionary<int, LayerData> m_Layers;

	/// <summary>
	/// Drops every layer, so later calls on a specific layer fail until AddDraw recreates it.
	/// Returns false only when nothing was ever added.
	/// </summary>
	public bool ClearAllDraws()
	{
		//
		// Check references
		if (this.m_Layers == null)
		{
			// Reference null
			return false;
		}
		//
		// Clear all elements, destroying the material copies of their items
		foreach (ToDrawVC Item in this.m_Layers.Values.SelectMany(LayerData => LayerData.ItemsToDraw.Values).SelectMany(Draws => Draws).OfType<ToDrawVC>()) Destroy(Item.Material);
		this.m_Layers.Clear();
		//
		// Entire element removed
		return true;
	}
	/// <summary>
	/// Keeps the layer and its keys' displacement but removes all keys from it; returns false if
	/// the layer does not exist.
	/// </summary>
	public bool ClearAllDraws(int Layer)
	{
		//
		// Check references
		if (this.m_Layers == null)
		{
			return false;
		}
		//
		// Get layer
		LayerData LayerData;
		if (!this.m_Layers.TryGetValue(Layer, out LayerData))
		{
			// Layer not found
			return false;
		}
		//
		// Clear layer items, destroying their material copies
		foreach (ToDrawVC Item in LayerData.ItemsToDraw.Values.SelectMany(Draws => Draws).OfType<ToDrawVC>()) Destroy(Item.Material);
		LayerData.ItemsToDraw.Clear();
		return true;
	}

	/// <summary>
	/// Overloads without a layer use layer 0, and overloads without the flag replace the items of
	/// an existing key.
	/// </summary>
	public bool AddDraw(string Key, params IToDraw[] ToDraw)
	{
		return this.AddDraw(0, Key, true, ToDraw);
	}
	public bool AddDraw(int Layer, string Key, params IToDraw[] ToDraw)
	{
		return this.AddDraw(Layer, Key, true, ToDraw);
	}
	public bool AddDraw(string Key, bool ResetDrawsForExistingKey, params IToDraw[] ToDraw)
	{
		return this.AddDraw(0, Key, ResetDrawsForExistingKey, ToDraw);
	}
	/// <summary>
	/// Creates the layer and key on demand. With the reset flag off, an existing key is rejected
	/// and left untouched; null items are skipped, and null or empty input still registers the key
	/// with no items.
	/// </summary>
	public bool AddDraw(int Layer, string Key, bool ResetDrawsForExistingKey, params IToDraw[] ToDraw)
	{
		//
		// Check key
		if (string.IsNullOrEmpty(Key))
		{
			// Invalid key
			return false;
		}
		//
		// Check references
		if (this.m_Layers == null)
		{
			this.m_Layers = new SortedDictionary<int, LayerData>();
		}
		//
		// Get layer
		LayerData LayerData;
		if (!this.m_Layers.TryGetValue(Layer, out LayerData))
		{
			LayerData = new LayerData();
			this.m_Layers.Add(Layer, LayerData);
		}
		//
		// Get drawables for key
		List<IToDraw> Draws;
		if (LayerData.ItemsToDraw.TryGetValue(Key, out Draws))
		{
			if (!ResetDrawsForExistingKey)
			{
				// Cannot add new draws to an already registered key
				return false;
			}
			//
			// Clear element, destroying the material copies of its items
			foreach (ToDrawVC Item in Draws.OfType<ToDrawVC>()) Destroy(Item.Material);
			Draws.Clear();
		}
		else
		{
			//
			// Create new key
			Draws = new List<IToDraw>();
			LayerData.ItemsToDraw.Add(Key, Draws);
		}
		//
		// Check items
		if (ToDraw != null)
		{
			// Register valid items
			Draws.AddRange(ToDraw.Where(Item => (Item != null)));
		}
		return true;
	}
	/// <summary>
	/// Lazy iterator: checks run only when enumerated, and changes to the key before enumeration
	/// finishes are visible.
	/// </summary>
	public IEnumerable<IToDraw> GetDrawItems(string Key)
	{
		return this.GetDrawItems(0, Key);
	}
	public IEnumerable<IToDraw> GetDrawItems(int Layer, string Key)
	{
		//
		// Check if all were removed
		if (this.m_Layers == null)
		{
			yield break;
		}
		//
		// Check key
		if (string.IsNullOrEmpty(Key))
		{
			yield break;
		}
		//
		// Get layers data
		LayerData LayerData;
		if (!this.m_Layers.TryGetValue(Layer, out LayerData))
		{
			yield break;
		}
		//
		// Get draw items
		List<IToDraw> Draw;
		if (!LayerData.ItemsToDraw.TryGetValue(Key, out Draw))
		{
			// Key not found
			yield break;
		}
		foreach (IToDraw Item in Draw)
		{
			// Return every draw item registered in the key
			yield return Item;
		}
	}
	public bool UpgradeDraw(string Key, params IToDraw[] ToDraw)
	{
		//
		// Upgrade draw in main layer
		return this.UpgradeDraw(0, Key, ToDraw);
	}
	/// <summary>
	/// Appends to an existing key only, never creating layers or keys; returns true only if at
	/// least one non-null item was added.
	/// </summary>
	public bool UpgradeDraw(int Layer, string Key, params IToDraw[] ToDraw)
	{
		//
		// Check references
		if (this.m_Layers == null)
		{
			// Reference is null
			return false;
		}
		//
		// Check key
		if (string.IsNullOrEmpty(Key))
		{
			// Invalid key
			return false;
		}
		//
		// Get layer data
		LayerData LayerData;
		if (!this.m_Layers.TryGetValue(Layer, out LayerData))
		{
			// Layer not found
			return false;
		}
		//
		// Get draws for key
		List<IToDraw> Draws;
		if (!LayerData.ItemsToDraw.TryGetValue(Key, out Draws))
		{
			// Key not found
			return false;
		}
		//
		// Get starting position
		int StartingPosition = Draws.Count;
		//
		// Add new items
		if (ToDraw != null)
		{
			// Register valid items
			Draws.AddRange(ToDraw.Where(Item => (Item != null)));
		}
		//
		// Check for elements added
		return (Draws.Count > StartingPosition);
	}
	public bool UpdateDrawColor(string Key, Color NewColor)
	{
		//
		// Update draw color
		return this.UpdateDrawColor(0, Key, NewColor);
	}
	/// <summary>
	/// Returns true even when the key holds no items.
	/// </summary>
	public bool UpdateDrawColor(int Layer, string Key, Color NewColor)
	{
		//
		// Check references
		if (this.m_Layers == null)
		{
			// Reference is null
			return false;
		}
		//
		// Check key
		if (string.IsNullOrEmpty(Key))
		{
			// Invalid key
			return false;
		}
		//
		// Get layer data
		LayerData LayerData;
		if (!this.m_Layers.TryGetValue(Layer, out LayerData))
		{
			// Layer not found
			return false;
		}
		//
		// Get draws for key
		List<IToDraw> Draws;
		if (!LayerData.ItemsToDraw.TryGetValue(Key, out Draws))
		{
			// Key not found
			return false;
		}
		//
		// Update color
		foreach (IToDraw ItemToDraw in Draws)
		{
			//
			// Change item color
			ItemToDraw.Color = NewColor;
		}
		return true;
	}
	public bool UpdateDrawColorAlpha(string Key, float NewColorAlpha)
	{
		//
		// Update draw color alpha
		return this.UpdateDrawColorAlpha(0, Key, NewColorAlpha);
	}
	/// <summary>
	/// Alpha is clamped to 0..1, e.g. 1.4 becomes 1; the RGB channels of each item are kept.
	/// </summary>
	public bool UpdateDrawColorAlpha(int Layer, string Key, float NewColorAlpha)
	{
		//
		// Check references
		if (this.m_Layers == null)
		{
			// Reference is null
			return false;
		}
		//
		// Check key
		if (string.IsNullOrEmpty(Key))
		{
			// Invalid key
			return false;
		}
		//
		// Get layer data
		LayerData LayerData;
		if (!this.m_Layers.TryGetValue(Layer, out LayerData))
		{
			// Layer not found
			return false;
		}
		//
		// Get draws for key
		List<IToDraw> Draws;
		if (!LayerData.ItemsToDraw.TryGetValue(Key, out Draws))
		{
			// Key not found
			return false;
		}
		//
		// Clamp alpha
		NewColorAlpha = Mathf.Clamp01(NewColorAlpha);
		//
		// Update color
		foreach (IToDraw ItemToDraw in Draws)
		{
			//
			// Change item color
			ItemToDraw.Color = new Color(ItemToDraw.Color.r, ItemToDraw.Color.g, ItemToDraw.Color.b, NewColorAlpha);
		}
		return true;
	}
	/// <summary>
	/// Only affects an existing layer, so call AddDraw first; the offset is in screen pixels.
	/// </summary>
	public bool UpdateLayerDisplacement(int Layer, Vector2 Displacement)
	{
		//
		// Check references
		if (this.m_Layers == null)
		{
			// Reference is null
			return false;
		}
		//
		// Get layer data
		LayerData LayerData;
		if (!this.m_Layers.TryGetValue(Layer, out LayerData))
		{
			// Layer not found
			return false;
		}
		//
		// Displace layer
		LayerData.PixelDisplacement = Displacement;
		return true;
	}
	/// <summary>
	/// Removes the key from every layer; true if it was found in at least one.
	/// </summary>
	public bool RemoveDraw(string Key)
	{
		//
		// Check references
		if (this.m_Layers == null)
		{
			// Reference is null
			return false;
		}
		//
		// Check key
		if (string.IsNullOrEmpty(Key))
		{
			// Invalid key
			return false;
		}
		int RemovedCount = 0;
		//
		// Destroy the material copies of the key's items in all layers
		foreach (ToDrawVC Item in this.m_Layers.Keys.SelectMany(Layer => this.GetDrawItems(Layer, Key)).OfType<ToDrawVC>()) Destroy(Item.Material);
		//
		// Get all layers
		foreach (LayerData LayerData in this.m_Layers.Values)
		{
			//
			// Try removing key from all layers
			if (LayerData.ItemsToDraw.Remove(Key))
			{
				RemovedCount++;
			}
		}
		return (RemovedCount >= 1);
	}
	public bool RemoveDraw(int Layer, string Key)
	{
		//
		// Check references
		if (this.m_Layers == null)
		{
			// Reference null
			return false;
		}
		//
		// Check key
		if (string.IsNullOrEmpty(Key))
		{
			// Invalid key
			return false;
		}
		//
		// Get layer
		LayerData LayerData;
		if (!this.m_Layers.TryGetValue(Layer, out LayerData))
		{
			// Layer not found
			return false;
		}
		//
		// Remove element, destroying the material copies of its items
		foreach (ToDrawVC Item in this.GetDrawItems(Layer, Key).OfType<ToDrawVC>()) Destroy(Item.Material);
		return LayerData.ItemsToDraw.Remove(Key);
	}
	void Awake()
	{
		this.m_Camera = GetComponent<Camera>();
	}
	/// <summary>
	/// Runs after the camera renders. Clearing depth only (not color) lets the lines draw over the
	/// scene without being hidden by its geometry.
	/// </summary>
	void OnPostRender()
	{
		//
		// Check for elements to render
		if (this.m_Layers != null)
		{
			//
			// Clean all buffers
			GL.Clear(true, false, default(Color));
			//
			// Draw all commands
			foreach (LayerData LayerData in this.m_Layers.Values)
			{
				//
				// Draw all items in all layers
				foreach (IToDraw ItemToDraw in
					LayerData.ItemsToDraw.Values.SelectMany<List<IToDraw>, IToDraw>(Draws => Draws))
				{
					//
					// Start renderer
					ItemToDraw.Render(this.m_Camera, LayerData.PixelDisplacement);
				}
			}
		}
	}

	/// <summary>
	/// Something the camera draws each frame with its layer's pixel offset.
	/// </summary>
	public interface IToDraw
	{
		Color Color { get; set; }

		void Render(Camera Camera, Vector2 PixelDisplacement);
		IToDraw Clone();
	}
	public abstract class ToDrawVC : IToDraw
	{
		private Material m_Material;
		public Material Material
		{
			get { return this.m_Material; }
		}
		public Color Color { get; set; }

		public ToDrawVC(Material Material, Color Color)
		{
			// Each item works on its own copy of the material, so setting its color does not
			// change the shared asset; the copy is destroyed when the item leaves the draw lists.
			this.m_Material = new Material(Material);
			this.Color = Color;
		}

		#region Virtual
		/// <summary>
		/// Pushes an orthographic identity matrix so vertices are given in viewport coordinates
		/// (0..1) and the camera matrices are restored afterwards.
		/// </summary>
		public void Render(Camera Camera, Vector2 PixelDisplacement)
		{
			//
			// Load default matrix
			GL.PushMatrix();
			GL.LoadIdentity();
			GL.LoadOrtho();
			//
			// Draw
			this.RenderVC(Camera, PixelDisplacement);
			//
			// Unload matrix
			GL.PopMatrix();
		}
		protected abstract void RenderVC(Camera Camera, Vector2 PixelDisplacement);
		public abstract IToDraw Clone();
		#endregion
	}
	/// <summary>
	/// A connected polyline given in world coordinates and projected through the camera each frame.
	/// </summary>
	public class LineStripWC : ToDrawVC
	{
		private Vector3[] m_WorldCoordinates;

		public LineStripWC(Material Material, params Vector3[] WorldCoordinates)
			: this(Material, Color.white, WorldCoordinates) { }
		public LineStripWC(Material Material, Color Color, params Vector3[] WorldCoordinates)
			: base(Material, Color)
		{
			// The array is stored as given, so later changes by the caller show up in the drawing.
			this.m_WorldCoordinates = WorldCoordinates;
		}

		#region ToDrawVC
		public override IToDraw Clone()
		{
			// Copies the points so the clone does not share the array.
			return new LineStripWC(this.Material, this.Color, m_WorldCoordinates.ToArray());
		}
		protected override void RenderVC(Camera Camera, Vector2 PixelDisplacement)
		{
			//
			// Check for pixel displacement
			bool HasPixelDisplacement = (PixelDisplacement.x != 0) || (PixelDisplacement.y != 0);
			//
			// Start drawing
			this.Material.color = this.Color;
			this.Material.SetPass(0);
			GL.Begin(GL.LINE_STRIP);
			GL.Color(this.Color);
			foreach (Vector3 Coordinate in this.m_WorldCoordinates)
			{
				//
				// Check for pixel displacement
				if (HasPixelDisplacement)
				{
					//
					// Calculate screen position
					Vector2 PixelCoordinates = Camera.WorldToScreenPoint(Coordinate);
					//
					// Displace position
					PixelCoordinates.x += PixelDisplacement.x;
					PixelCoordinates.y += PixelDisplacement.y;
					//
					// Get viewport coordinates
					Vector2 MappedCoordinates = Camera.ScreenToViewportPoint(PixelCoordinates);
					//
					// Draw coordinates
					GL.Vertex3(MappedCoordinates.x, MappedCoordinates.y, 1f);
				}
				else
				{
					//
					// Calculate coordinates
					Vector2 MappedCoordinates = Camera.WorldToViewportPoint(Coordinate);
					//
					// Draw coordinates
					GL.Vertex3(MappedCoordinates.x, MappedCoordinates.y, 1f);
				}
			}
			GL.End();
		}
		#endregion
	}
}
