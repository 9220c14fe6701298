/*
 * Converts colours between RGB and HSV and builds adjustments on that conversion. Most helpers
 * convert to HSV, change value, saturation or hue, convert back with HSVToRGB and restore the
 * source alpha. RGBToHSV yields all three components in 0..1, and the Modulate methods only
 * forward to popLumHSV, adjustLumHSV and colorMatchOnGrayTexture.
 */
using UnityEngine;

public class HSVColorUtility : MonoBehaviour
{
	public static Color ModulateLuminanceByPercent(Color inColor, float luminanceValue, bool alsoModSat = false)
	{
		return HSVColorUtility.popLumHSV(inColor, luminanceValue, alsoModSat);
	}

	public static Color ModulateLuminanceToValue(Color inColor, float luminanceValue)
	{
		return HSVColorUtility.adjustLumHSV(inColor, luminanceValue);
	}

	public static Color ModulateColorForGrayscale(Color inColor, float grayValueOffset)
	{
		return HSVColorUtility.colorMatchOnGrayTexture(inColor, grayValueOffset);
	}

	/// <summary>
	/// Takes hue and saturation from hueColor but keeps the value and alpha of inColor, so a dark
	/// input stays dark in the new tint.
	/// </summary>
	public static Color MixColorHueSat(Color inColor, Color hueColor)
	{
		Vector3 inHSV = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(inColor, out inHSV.x, out inHSV.y, out inHSV.z);
		Vector3 hueHSV = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(hueColor, out hueHSV.x, out hueHSV.y, out hueHSV.z);
		Color result = new Color(0f, 0f, 0f, 0f);
		result = HSVColorUtility.HSVToRGB(hueHSV.x, hueHSV.y, inHSV.z);
		result.a = inColor.a;
		return result;
	}

	public static Color adjustAlpha(Color thisColor, float thisAlpha)
	{
		return new Color(thisColor.r, thisColor.g, thisColor.b, thisAlpha);
	}

	/// <summary>
	/// Averages each channel's distance from mid gray, scaled to 0..1: (0.5, 0.5, 0.5) gives 0 and
	/// pure red gives 1.
	/// </summary>
	public static float colorIntensity(Color sourceColor)
	{
		float redIntensity = Mathf.Abs(sourceColor.r * 2f - 1f);
		float greenIntensity = Mathf.Abs(sourceColor.g * 2f - 1f);
		float blueIntensity = Mathf.Abs(sourceColor.b * 2f - 1f);
		return (redIntensity + greenIntensity + blueIntensity) / 3f;
	}

	/// <summary>
	/// Scaling RGB by a positive grayValue leaves hue and saturation unchanged, so only value
	/// moves. The result is pushed away from the scaled value by the same gap divided by grayValue.
	/// Worked example: value 0.6 with grayValue 0.5 scales to 0.3, giving 0.6 + 0.3 * 2 = 1.2,
	/// which clamps to 1.
	/// </summary>
	public static Color colorMatchOnGrayTexture(Color sourceColor, float grayValue)
	{
		Vector3 sourceHSV = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out sourceHSV.x, out sourceHSV.y, out sourceHSV.z);
		Color scaledColor = sourceColor * grayValue;
		Vector3 scaledHSV = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(scaledColor, out scaledHSV.x, out scaledHSV.y, out scaledHSV.z);
		Vector3 hsvShift = new Vector3(0f, 0f, 0f);
		hsvShift.x = sourceHSV.x - scaledHSV.x;
		hsvShift.y = sourceHSV.y - scaledHSV.y;
		hsvShift.z = sourceHSV.z - scaledHSV.z;
		Vector3 resultHSV = new Vector3(0f, 0f, 0f);
		resultHSV.x = Mathf.Clamp01(sourceHSV.x + hsvShift.x);
		resultHSV.y = Mathf.Clamp01(sourceHSV.y + hsvShift.y);
		resultHSV.z = Mathf.Clamp01(sourceHSV.z + hsvShift.z * (1f / grayValue));
		Color result = new Color(0f, 0f, 0f, 0f);
		result = HSVColorUtility.HSVToRGB(resultHSV.x, resultHSV.y, resultHSV.z);
		result.a = sourceColor.a;
		return result;
	}

	public static Color adjustLumToGrayValue(Color sourceColor, float targetGV)
	{
		Vector3 hsv = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out hsv.x, out hsv.y, out hsv.z);
		Color result = new Color(0f, 0f, 0f, 0f);
		result = HSVColorUtility.HSVToRGB(hsv.x, hsv.y, Mathf.Clamp01(targetGV));
		result.a = sourceColor.a;
		return result;
	}

	/// <summary>
	/// A lumPct of 1 returns the input. Above 1, value moves toward 1 by that fraction of the
	/// headroom; below 1, it moves toward 0. Worked example: value 0.4 with 1.5 gives 0.4 + 0.6 *
	/// 0.5 = 0.7, and with 0.5 gives 0.2.
	/// </summary>
	public static Color adjustLumHSV(Color sourceColor, float lumPct)
	{
		Vector3 hsv = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out hsv.x, out hsv.y, out hsv.z);
		float roomUp = 1f - hsv.z;
		float roomDown = hsv.z;
		float shift = 1f;
		if (lumPct > 1f)
		{
			lumPct -= 1f;
			shift = roomUp * lumPct;
		}
		else if (lumPct < 1f)
		{
			lumPct = 1f - lumPct;
			shift = -roomDown * lumPct;
		}
		else
		{
			return sourceColor;
		}
		Color result = new Color(0f, 0f, 0f, 0f);
		result = HSVColorUtility.HSVToRGB(hsv.x, hsv.y, Mathf.Clamp01(hsv.z + shift));
		result.a = sourceColor.a;
		return result;
	}

	/// <summary>
	/// Mirrors lumPct around 1, so 1.5 darkens as 0.5 would and 0.5 brightens as 1.5 would.
	/// </summary>
	public Color adjustLumHSVInvert(Color sourceColor, float lumPct)
	{
		return HSVColorUtility.adjustLumHSV(sourceColor, 2f - lumPct);
	}

	/// <summary>
	/// Adds popAmt straight to value. With alsoModSat, any excess past 1 is taken from saturation:
	/// value 0.8 with popAmt 0.3 clamps to 1 and lowers saturation by 0.1.
	/// </summary>
	public static Color popLumHSV(Color sourceColor, float popAmt, bool alsoModSat = false)
	{
		Vector3 hsv = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out hsv.x, out hsv.y, out hsv.z);
		Color result = new Color(0f, 0f, 0f, 0f);
		result = HSVColorUtility.HSVToRGB(hsv.x, hsv.y, Mathf.Clamp01(hsv.z + popAmt));
		result.a = sourceColor.a;
		if (alsoModSat)
		{
			float overflow = 0f;
			if (hsv.z + popAmt > 1f)
			{
				overflow = hsv.z + popAmt - 1f;
			}
			Vector3 resultHSV = new Vector3(0f, 0f, 0f);
			HSVColorUtility.RGBToHSV(result, out resultHSV.x, out resultHSV.y, out resultHSV.z);
			result = HSVColorUtility.HSVToRGB(resultHSV.x, Mathf.Clamp01(resultHSV.y - overflow), resultHSV.z);
		}
		return result;
	}

	/// <summary>
	/// Same headroom scheme as adjustLumHSV applied to saturation: 1 returns the input, 2 gives
	/// full saturation and 0 gives gray.
	/// </summary>
	public static Color adjustSatHSV(Color sourceColor, float satPct)
	{
		Vector3 hsv = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out hsv.x, out hsv.y, out hsv.z);
		float roomUp = 1f - hsv.y;
		float roomDown = hsv.y;
		float shift = 1f;
		if (satPct > 1f)
		{
			satPct -= 1f;
			shift = roomUp * satPct;
		}
		else if (satPct < 1f)
		{
			satPct = 1f - satPct;
			shift = -roomDown * satPct;
		}
		else
		{
			return sourceColor;
		}
		Color result = new Color(0f, 0f, 0f, 0f);
		result = HSVColorUtility.HSVToRGB(hsv.x, Mathf.Clamp01(hsv.y + shift), hsv.z);
		result.a = sourceColor.a;
		return result;
	}

	/// <summary>
	/// offsetPct is a fraction of the hue circle: a hue of 0.9 shifted by 0.2 reaches 1.1 and wraps
	/// to 0.1.
	/// </summary>
	public static Color OffsetHue(Color sourceColor, float offsetPct)
	{
		Vector3 hsv = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out hsv.x, out hsv.y, out hsv.z);
		float hue = hsv.x;
		hue += offsetPct;
		// Wraps values above 1 and below 0 back into the 0..1 range.
		if (hue > 1f)
		{
			hue = Mathf.Clamp01(hue - 1f);
		}
		else if (hue < 0f)
		{
			hue = Mathf.Clamp01(hue + 1f);
		}
		Color result = new Color(0f, 0f, 0f, 0f);
		result = HSVColorUtility.HSVToRGB(hue, hsv.y, hsv.z);
		result.a = sourceColor.a;
		return result;
	}

	/// <summary>
	/// The largest channel becomes value, with sector offset 0 for red, 2 for green and 4 for blue.
	/// Ties never pick blue.
	/// </summary>
	public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
	{
		if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r)
		{
			HSVColorUtility.RGBToHSVHelper(4f, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
		}
		else if (rgbColor.g > rgbColor.r)
		{
			HSVColorUtility.RGBToHSVHelper(2f, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
		}
		else
		{
			HSVColorUtility.RGBToHSVHelper(0f, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
		}
	}

	/// <summary>
	/// Saturation is chroma over value. Hue is the offset plus the other two channels' difference
	/// over chroma, divided by 6 and wrapped. Worked example: (1, 0, 0.5) gives (0 - 0.5) / 1 / 6 +
	/// 1, about 0.917.
	/// </summary>
	private static void RGBToHSVHelper(float offset, float dominantcolor, float colorone, float colortwo, out float H, out float S, out float V)
	{
		V = dominantcolor;
		if (V != 0f)
		{
			float min = 0f;
			if (colorone > colortwo)
			{
				min = colortwo;
			}
			else
			{
				min = colorone;
			}
			float chroma = V - min;
			if (chroma != 0f)
			{
				S = chroma / V;
				H = offset + (colorone - colortwo) / chroma;
			}
			else
			{
				S = 0f;
				H = offset + (colorone - colortwo);
			}
			H /= 6f;
			if (H < 0f)
			{
				H += 1f;
			}
		}
		else
		{
			S = 0f;
			H = 0f;
		}
	}

	/// <summary>
	/// Splits the hue into six sectors; each decides which channel holds V, which holds V * (1 - S)
	/// and which ramps. Switching on sector + 1 lets sector -1 and sector 6 reuse the sector 5 and
	/// sector 0 layouts. Worked example: H 0.25, S 1, V 1 gives sector 1, fraction 0.5 and RGB
	/// (0.5, 1, 0).
	/// </summary>
	public static Color HSVToRGB(float H, float S, float V)
	{
		if (S == 0f)
		{
			return new Color(V, V, V);
		}
		if (V == 0f)
		{
			return Color.black;
		}
		Color rgb = Color.black;
		float scaledHue = H * 6f;
		int sector = Mathf.FloorToInt(scaledHue);
		float fraction = scaledHue - sector;
		float low = V * (1f - S);
		float falling = V * (1f - S * fraction);
		float rising = V * (1f - S * (1f - fraction));
		switch (sector + 1)
		{
		case 0:
			rgb.r = V;
			rgb.g = low;
			rgb.b = falling;
			break;
		case 1:
			rgb.r = V;
			rgb.g = rising;
			rgb.b = low;
			break;
		case 2:
			rgb.r = falling;
			rgb.g = V;
			rgb.b = low;
			break;
		case 3:
			rgb.r = low;
			rgb.g = V;
			rgb.b = rising;
			break;
		case 4:
			rgb.r = low;
			rgb.g = falling;
			rgb.b = V;
			break;
		case 5:
			rgb.r = rising;
			rgb.g = low;
			rgb.b = V;
			break;
		case 6:
			rgb.r = V;
			rgb.g = low;
			rgb.b = falling;
			break;
		case 7:
			rgb.r = V;
			rgb.g = rising;
			rgb.b = low;
			break;
		}
		rgb.r = Mathf.Clamp(rgb.r, 0f, 1f);
		rgb.g = Mathf.Clamp(rgb.g, 0f, 1f);
		rgb.b = Mathf.Clamp(rgb.b, 0f, 1f);
		return rgb;
	}
}
