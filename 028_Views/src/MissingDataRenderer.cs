/*
 * Shows a text message in place of image data. It fills a black area the size of the van's image,
 * or 640 by 480 when there is none, then writes the message in red inside a margin that scales
 * with width. The scaling, cache and serialization members do nothing, IsCacheable returns false,
 * and CompatibleWith accepts any van. Only the message, the visibility flag and the
 * settings-changed event hold state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using Mango.Data;
using Mango.Views;

[Mango.Serialization.MangoSerialization(SerializeAs = "MissingDataRenderer")]
class MissingDataRenderer : IPictureRenderer<FieldVan>, IRenderer, IDisposable, IHaveCache, Mango.Serialization.IMangoSerializable
{

	bool visible = false;
	Mango.Views.ViewSettingsChangedHandler viewSettingsChanged;

	public MissingDataRenderer(string message)
	{
        SetMessage(message);
	}
	public void SetScalingType(ScalingType scalingType)
	{
	}

	public void SetZoom(float zoom)
	{
	}

	public void SetRotation(float rotation)
	{
	}

	public void SetTint(float red, float green, float blue)
	{
	}

	public CacheType CacheType { set { } }

	public bool IsCacheable()
	{
		return false;
	}

	public bool Visible
	{
		get
		{
			return visible;
		}
		set { visible = value; }
	}

	public void ClearCache(CacheType cacheType)
	{
	}
	public void Dispose()
	{
	}

	public event ViewSettingsChangedHandler ViewSettingsChangedEvent
	{
		add
		{
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // value that was read; otherwise the loop retries with the newer value, so concurrent
            // subscribers are not lost.
            ViewSettingsChangedHandler current = viewSettingsChanged;
			ViewSettingsChangedHandler previous;
			do
			{
				previous = current;
				ViewSettingsChangedHandler combined = (ViewSettingsChangedHandler)Delegate.Combine(previous, value);
				current = System.Threading.Interlocked.CompareExchange(ref viewSettingsChanged, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
            // Same retry loop as add, using Delegate.Remove.
            ViewSettingsChangedHandler current = viewSettingsChanged;
			ViewSettingsChangedHandler previous;
			do
			{
				previous = current;
				ViewSettingsChangedHandler reduced = (ViewSettingsChangedHandler)Delegate.Remove(previous, value);
				current = System.Threading.Interlocked.CompareExchange(ref viewSettingsChanged, reduced, previous);
			}
			while (current != previous);
		}
	}

	public bool CompatibleWith(FieldVan van)
	{
		return true;
	}

	public bool OnEntryChanged(FieldVan van, object entry)
	{
		return false;
	}

	public void Serialize(Mango.Serialization.Serializer serializer)
	{
	}

	public void Deserialize(Mango.Serialization.Serializer serializer)
	{
	}

	string message;

	private void SetMessage(string text)
	{
        message = text;
	}

	private string GetMessage()
	{
		return message;
	}


	public SerializableRange<decimal>[] DrawTo(Graphics graphics, Rectangle destination, Rectangle source, FieldVan van)
	{
		int width;

		// With no van or no image data, the size falls back to 640 by 480.
		if (van != null && van.HasImageData)
			width = van.Size.Width;
		else
			width = 640;

		int height;
		if (van != null && van.HasImageData)
			height = van.Size.Height;
		else
			height = 480;

        Rectangle area = new Rectangle(0, 0, width, height);
		using (Brush background = new SolidBrush(Color.Black))
			graphics.FillRectangle(background, area);

            // The margin also sets the font size, so the text grows with image width.
            int margin = GetMargin(width);
			area.Inflate(-margin, -margin);

			using (Font font = new Font(StringResources.GetString(311628185), margin))
			using (SolidBrush textBrush = new SolidBrush(Color.Red))
				graphics.DrawString(GetMessage(), font, textBrush, area);

		// Returns the single range 0 to 1 on every call.
		return new SerializableRange<decimal>[] { new SerializableRange<decimal>(decimal.Zero, decimal.One) };
	}

	/// <summary>
	/// Two percent of width plus 3, with a minimum of 5: width 640 gives 12 + 3 = 15, and width 100
	/// gives 2 + 3 = 5.
	/// </summary>
	private int GetMargin(int width)
	{
		return Math.Max((width * 2 / 100) + 3, 5);
	}
}
