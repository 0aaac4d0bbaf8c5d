using System;
using EdyCommonTools;
using UnityEngine;

namespace VehiclePhysics
{

/// <summary>
/// Utility methods to evaluate and visualize electric motor torque maps. These maps have an input
/// range between -1.0 and 1.0, and a RPM range from 0 to maxRpm. The method that evaluate the maps
/// actually accept arbitrary input and rpm ranges, which can be used for charting purposes.
/// </summary>

public static class ElectricMotorUtils
{
	const int numCurves = 10;

	static readonly Color mainMotorCurveColor = GColor.accentGreen;
	static readonly Color secondaryMotorCurveColor = mainMotorCurveColor * 0.45f;
	static readonly Color mainRegenCurveColor = GColor.accentBlue;
	static readonly Color secondaryRegenCurveColor = mainRegenCurveColor * 0.45f;
	static readonly Color mainBrakeRegenCurveColor = GColor.accentRed;
	static readonly Color secondaryBrakeRegenCurveColor = mainBrakeRegenCurveColor * 0.45f;
	static readonly Color mainGridColor = GColor.green * 0.4f;
	static readonly Color secondaryGridColor = GColor.green * 0.2f;
	static readonly Color axisColor = GColor.white * 0.5f;

	const float minTorqueRange = 10f;		// Minimum vertical range in Nm (uses 0-10 range)
	const float minRpmRange = 20f;		// Minimum horizontal range in RPM (uses 0-20 range)

	const float verticalRulerX = 0.04f;
	const float rightMarginX = 0.03f;
	const float horizontalHeaderY = 0.05f;
	const float horizontalRulerY = 0.05f;

	const float maxBrakePressure = 100f;


	//----------------------------------------------------------------------------------------------
	// Electric motor torque maps
	//----------------------------------------------------------------------------------------------

	/// <summary>
	/// Returns the motor torque for the given input and rpm. Positive input is the throttle position,
	/// negative input is the brake pedal pressure for the regenerative torque. The efficiency factor
	/// reduces the positive torque and increases the magnitude of the negative torque.
	/// </summary>
	public static float EvaluateTorque (float input, float rpm, ElectricMotor.Settings torqueMap)
	{
		float throttlePosition = SplitThrottlePosition(input);
		// Scales brake input 0..1 to a pressure of 0..100.
		float brakePedalPressure = SplitBrakePosition(input) * maxBrakePressure;

		float result = torqueMap.GetElectricalTorque(rpm, throttlePosition, brakePedalPressure);
		float efficiencyFactor = torqueMap.GetEfficiencyFactor (rpm);

		// Negative (regenerative) torque is divided, so its magnitude grows. With efficiency 0.9,
		// 100 Nm gives 90 Nm and -100 Nm gives about -111.1 Nm. Zero torque takes the multiply
		// branch.
		return (result >= 0) ? (result * efficiencyFactor) : (result / efficiencyFactor);
	}


	/// <summary>
	/// Returns the maximum torque for the given input. It evaluates the main torque curve at
	/// its 100% value, testing with different discrete RPM values and returning the maximum
	/// output found.
	/// </summary>
	public static float EvaluateMaxTorque (float input, float maxRpm, Func<float, float, float> evaluateTorqueFn, int resolution = 20)
	{
		// Samples rpm 0 plus resolution evenly spaced points up to maxRpm. With 8000 rpm and
		// resolution 20 the step is 400 rpm. With resolution 0 only rpm 0 is tested.
		float max = evaluateTorqueFn(input, 0f);
		for (int i = 1; i <= resolution; i++)
		{
			float test = maxRpm * i / resolution;
			float value = evaluateTorqueFn(input, test);
			if (value > max) max = value;
		}

		return max;
	}


	/// <summary>
	/// Returns the minimum torque for the given input. Like <see cref="EvaluateMaxTorque" />,
	/// returns the minimum output found when the RPM value is tested throughout.
	/// </summary>
	public static float EvaluateMinTorque (float input, float maxRpm, Func<float, float, float> evaluateTorqueFn, int resolution = 20)
	{
		float min = evaluateTorqueFn(input, 0f);
		for (int i = 1; i <= resolution; i++)
		{
			float test = maxRpm * i / resolution;
			float value = evaluateTorqueFn(input, test);
			if (value < min) min = value;
		}

		return min;
	}


	//----------------------------------------------------------------------------------------------
	// Chart rendering and layout
	//----------------------------------------------------------------------------------------------

	/// <summary>
	/// Renders all the torque maps into the texture.
	/// The range of RPM values is from 0 to maxRange, and the throttle range
	/// goes from -1.0 to 1.0
	/// </summary>
	public static void PlotTorqueMap (TextureCanvas canvas, float maxRange, Func<float, float, float> evaluateTorqueFn)
	{
		// Takes the lower bound only at full brake (-1) and the upper bound only at full throttle
		// (+1).
		float min = EvaluateMinTorque(-1, maxRange, evaluateTorqueFn);
		float max = EvaluateMaxTorque(+1, maxRange, evaluateTorqueFn);

		// Forces the range to cover at least -10..10 Nm, so zero is always inside it and a flat or
		// all-zero map still gets a non-zero height.
		min = Mathf.Min(-minTorqueRange, min);
		max = Mathf.Max(+minTorqueRange, max);

		canvas.rect = ComputeViewport(maxRange, min, max);

		DrawGridAndAxis(canvas);
		PlotCurves(canvas, evaluateTorqueFn);
	}


	/// <summary>
	/// Draws all the relevant curves for the given input.
	/// </summary>
	static void PlotCurves (TextureCanvas canvas, Func<float, float, float> evaluateCurveFn, bool showZeroInputCurve = true)
	{
		// xMax includes the right margin, so the curves run slightly past the given range.
		float maxRpm = canvas.rect.xMax;

		// Intermediate inputs 0.1 to 0.9 come first. The main curves for ±1 and 0 are drawn after
		// them, so they appear on top.
		for (int i = 1; i < numCurves; i++)
		{
			var input = i / (float)numCurves;
			// The colour comes from the sign of the torque at rpm 0.
			canvas.color = evaluateCurveFn(input, 0) >= 0 ? secondaryMotorCurveColor : secondaryRegenCurveColor;
			canvas.Function(rpm => evaluateCurveFn(input, rpm), 0, maxRpm);
			canvas.color = secondaryBrakeRegenCurveColor;
			canvas.Function(rpm => evaluateCurveFn(-input, rpm), 0, maxRpm);
		}

		canvas.color = mainMotorCurveColor; canvas.Function(rpm => evaluateCurveFn(+1, rpm), 0, maxRpm);
		canvas.color = mainBrakeRegenCurveColor; canvas.Function(rpm => evaluateCurveFn(-1, rpm), 0, maxRpm);

		if (showZeroInputCurve)
		{
			canvas.color = mainRegenCurveColor; canvas.Function(rpm => evaluateCurveFn(0, rpm), 0, maxRpm);
		}
	}


	/// <summary>
	/// Draws the main X and Y axis, the horizontal and vertical lines for 0, and a dense grid plus
	///  a wide grid showing their intervals, to facilitate readability.
	/// </summary>
	static void DrawGridAndAxis (TextureCanvas canvas, bool partialXAxis = true)
	{
		// For a height of 250 this gives a main grid of 100 and a dense grid of 10.
		float maxGridDelta = GetAdaptiveDelta(canvas.rect.height);
		float minGridDelta = maxGridDelta / 10;

		canvas.color = secondaryGridColor;
		canvas.Grid(100, minGridDelta);
		canvas.color = mainGridColor;
		canvas.Grid(1000, maxGridDelta);

		canvas.color = axisColor;
		if (partialXAxis)
			canvas.Line(canvas.rect.xMin, 0, 0, 0);
		else
			canvas.HorizontalLine(0);
		canvas.VerticalLine(0);
	}


	/// <summary>
	/// Returns an adaptive grid size depending on the given range
	/// </summary>
	static float GetAdaptiveDelta (float maxValue)
	{
		// The thresholds are 1.1 times each step. The minimum ±10 range gives a height of about
		// 22.2, which selects a step of 10.
		if (maxValue < 11) return 1;
		else if (maxValue < 110) return 10;
		else if (maxValue < 1100) return 100;
		else if (maxValue < 11000) return 1000;
		return 10000;
	}


	/// <summary>
	/// A single input yields throttle or brake, never both non-zero.
	/// </summary>
	public static float SplitThrottlePosition (float input)
	{
		return Mathf.Clamp01(input);
	}

	public static float SplitBrakePosition (float input)
	{
		return Mathf.Clamp01(-input);
	}


	/// <summary>
	/// Computes the viewport depending on the given range of values. The viewport contains margins
	/// to allow room for the axes, the ruler, and the title.
	/// </summary>
	static Rect ComputeViewport (float horizontalMax, float functionMin, float functionMax)
	{
		horizontalMax = Mathf.Max(horizontalMax, minRpmRange);

		var horizontal = ComputeHorizontalOffsetAndRange(horizontalMax);
		var vertical = ComputeVerticalOffsetAndRange(functionMin, functionMax);

		return new Rect(-horizontal.x, -vertical.x, horizontal.y, vertical.y);
	}

	static Vector2 ComputeHorizontalOffsetAndRange (float horizontalMax)
	{
		float graphWidth = 1f - verticalRulerX - rightMarginX;
		float graphTotalWidth = horizontalMax / graphWidth;

		// For horizontalMax 1000 the total width is 1075.27 and the offset is 43.01. The rect then
		// spans x = -43.01 to 1032.26, leaving the right margin past 1000.
		return new Vector2(graphTotalWidth * verticalRulerX, graphTotalWidth);
	}

	static Vector2 ComputeVerticalOffsetAndRange (float functionMin, float functionMax)
	{
		float graphHeight = 1f - horizontalHeaderY - horizontalRulerY;
		float graphTotalHeight = (functionMax - functionMin) / graphHeight;

		// The offset moves the rect's bottom below functionMin by the ruler margin. For a range of
		// -10 to 10 the total height is 22.22, the offset is 11.11, and the rect spans y = -11.11
		// to 11.11.
		return new Vector2(graphTotalHeight * horizontalRulerY - functionMin, graphTotalHeight);
	}

}

}		// namespace VehiclePhysics
