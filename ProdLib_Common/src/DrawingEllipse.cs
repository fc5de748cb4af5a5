/*
 * Holds an ellipse or elliptical arc: centre, axes, rotation, start and end angles, a 3D normal
 * and a full-ellipse flag, each stored as given. Only Translate is overridden, and it moves the
 * centre. Rotate is the base no-op, and the bounds come from the base, which return 0, so
 * GetExtents on an ellipse returns false.
 */
namespace ProdLib_Common;

public class DrawingEllipse : DrawingPrimitiveBase
{
	private Point2D _oCenterPoint;

	private double _oMajorAxis;

	private double _oMinorAxis;

	private double p_dRotation;

	private double p_dStartAngle;

	private double p_dEndAngle;

	private Vector3D p_dNormal;

	private bool p_dIsFullEllipse;

	public Point2D CenterPoint
	{
		get
		{
			return _oCenterPoint;
		}
		set
		{
			_oCenterPoint = value;
		}
	}

	public double MajorAxis
	{
		get
		{
			return _oMajorAxis;
		}
		set
		{
			_oMajorAxis = value;
		}
	}

	public double MinorAxis
	{
		get
		{
			return _oMinorAxis;
		}
		set
		{
			_oMinorAxis = value;
		}
	}

	public double Rotation
	{
		get
		{
			return p_dRotation;
		}
		set
		{
			p_dRotation = value;
		}
	}

	public double StartAngle
	{
		get
		{
			return p_dStartAngle;
		}
		set
		{
			p_dStartAngle = value;
		}
	}

	public double EndAngle
	{
		get
		{
			return p_dEndAngle;
		}
		set
		{
			p_dEndAngle = value;
		}
	}

	public Vector3D Normal
	{
		get
		{
			return p_dNormal;
		}
		set
		{
			p_dNormal = value;
		}
	}

	public bool IsFullEllipse
	{
		get
		{
			return p_dIsFullEllipse;
		}
		set
		{
			p_dIsFullEllipse = value;
		}
	}

	public override void Translate(Vector2D translation)
	{
		CenterPoint += translation;
	}
}
