/*
 * Measures a string with WPF text formatting and combines that with font size, alignment and the
 * insertion point into the box the four bound methods read. SetNonScaledSize runs when Text is set
 * and again on every box calculation, so font changes made after Text are picked up. Each bound
 * call measures the text again. Translate moves the insertion point, and Rotate leaves the text as
 * it is.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace ProdLib_Common;

public class DrawingText : DrawingPrimitiveBase
{
	public enum HorizontalTextAlignments
	{
		Left,
		Center,
		Right
	}

	public enum VerticalTextAlignments
	{
		Top,
		Center,
		Bottom
	}

	public enum FontStyles
	{
		Normal,
		Italic,
		Oblique
	}

	private string p_sText;

	private double _fontSize = 12.0;

	public double AcadWidthFactor { get; set; } = 1.0;


	public double NonScaledWidth { get; set; }

	public double NonScaledHeight { get; set; }

	public string Text
	{
		get
		{
			return p_sText;
		}
		set
		{
			p_sText = value;
			SetNonScaledSize();
		}
	}

	public Point2D InsertionPoint { get; set; }

	public string FontFamily { get; set; }

	public double FontSize
	{
		get
		{
			return _fontSize;
		}
		set
		{
			_fontSize = value;
		}
	}

	public double RotationAngle { get; set; }

	public double RotateAroundWidthFactor { get; set; }

	public double RotateAroundHeightFactor { get; set; }

	public HorizontalTextAlignments HorizontalTextAlignment { get; set; }

	public VerticalTextAlignments VerticalTextAlignment { get; set; }

	public bool YAxisUp { get; set; }

	public bool IsHeightInModelUnits { get; set; }

	public FontStyles FontStyle { get; set; }

	public DrawingText()
	{
		FontFamily = "Arial";
		FontStyle = FontStyles.Normal;
	}

	public override double GetMaxX(double dScaleFactor)
	{
		return GetTextBoundingBox(dScaleFactor).MaxCorner.x;
	}

	public override double GetMaxY(double dScaleFactor)
	{
		return GetTextBoundingBox(dScaleFactor).MaxCorner.y;
	}

	public override double GetMinX(double dScaleFactor)
	{
		return GetTextBoundingBox(dScaleFactor).MinCorner.x;
	}

	public override double GetMinY(double dScaleFactor)
	{
		return GetTextBoundingBox(dScaleFactor).MinCorner.y;
	}

	public override void Rotate(double angle, Point2D bypoint)
	{
	}

	public override void Translate(Vector2D translation)
	{
		InsertionPoint += translation;
	}

	private clsBoundingBox2D GetTextBoundingBox(double dScaleFactor)
	{
		SetNonScaledSize();
		// For a model-unit height the scale is forced to 1, so the sizes below are used as
		// measured times FontSize.
		if (IsHeightInModelUnits)
		{
			dScaleFactor = 1.0;
		}
		// The measured sizes are for a 1.0 em font, so multiplying by FontSize gives the real
		// size. Offsets are then divided by dScaleFactor.
		double textWidth = NonScaledWidth * FontSize;
		double textHeight = NonScaledHeight * FontSize;
		double leftX = InsertionPoint.x;
		// Example: insertion x 100, NonScaledWidth 2, FontSize 10 and scale 2 give a width of 10
		// units. Center alignment then puts leftX at 95 and rightX at 105.
		switch (HorizontalTextAlignment)
		{
		case HorizontalTextAlignments.Center:
			leftX -= textWidth / 2.0 / dScaleFactor;
			break;
		case HorizontalTextAlignments.Right:
			leftX -= textWidth / dScaleFactor;
			break;
		case HorizontalTextAlignments.Left:
			break;
		}
		double topY = InsertionPoint.y;
		switch (VerticalTextAlignment)
		{
		case VerticalTextAlignments.Center:
			// For Center and Bottom alignment, the top edge lies above the insertion point. That
			// is +y when YAxisUp is set and -y otherwise.
			if (YAxisUp)
			{
				topY += textHeight / 2.0 / dScaleFactor;
			}
			else
			{
				topY -= textHeight / 2.0 / dScaleFactor;
			}
			break;
		case VerticalTextAlignments.Bottom:
			if (YAxisUp)
			{
				topY += textHeight / dScaleFactor;
			}
			else
			{
				topY -= textHeight / dScaleFactor;
			}
			break;
		case VerticalTextAlignments.Top:
			break;
		}
		double rightX = leftX + textWidth / dScaleFactor;
		double bottomY;
		// With YAxisUp the box extends downward from topY. Otherwise it extends upward in number,
		// so topY is then the smaller y and MinCorner.y is the larger one. GetExtents reorders
		// them.
		if (YAxisUp)
		{
			bottomY = topY - textHeight / dScaleFactor;
		}
		else
		{
			bottomY = topY + textHeight / dScaleFactor;
		}
		// Only the left edge moves, because rightX was fixed above. RotationAngle is in degrees.
		// With 90, a RotateAroundWidthFactor of 0.5 and the example above, leftX moves by 10 × 0.5
		// × 1 = 5, from 95 to 100.
		leftX += textWidth / dScaleFactor * RotateAroundWidthFactor * System.Math.Abs(System.Math.Sin(RotationAngle * System.Math.PI / 180.0));
		return new clsBoundingBox2D
		{
			MinCorner = new Point2D(leftX, bottomY),
			MaxCorner = new Point2D(rightX, topY)
		};
	}

	private void SetNonScaledSize()
	{
		System.Windows.Media.FontFamily fontFamily = new System.Windows.Media.FontFamily(FontFamily);
		// The local FontStyles values map one to one onto WPF's styles. Weight and stretch are
		// always Normal.
		System.Windows.FontStyle fontStyle = System.Windows.FontStyles.Normal;
		switch (FontStyle)
		{
		case FontStyles.Normal:
			fontStyle = System.Windows.FontStyles.Normal;
			break;
		case FontStyles.Italic:
			fontStyle = System.Windows.FontStyles.Italic;
			break;
		case FontStyles.Oblique:
			fontStyle = System.Windows.FontStyles.Oblique;
			break;
		}
		Typeface typeface = new Typeface(fontFamily, fontStyle, FontWeights.Normal, FontStretches.Normal);
		// Formatting at em size 1.0, in the current culture and left to right, gives sizes per
		// unit of font size. The brush only satisfies the constructor, since the text is measured
		// and not drawn here.
		FormattedText formattedText = new FormattedText(Text, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, 1.0, Brushes.Transparent);
		NonScaledWidth = formattedText.Width;
		NonScaledHeight = formattedText.Height;
	}
}
