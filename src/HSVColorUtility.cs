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
	/// Hue and saturation come from hueColor, brightness and alpha from inColor.
	/// </summary>
	public static Color MixColorHueSat(Color inColor, Color hueColor)
	{
		Vector3 vector = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(inColor, out vector.x, out vector.y, out vector.z);
		Vector3 vector2 = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(hueColor, out vector2.x, out vector2.y, out vector2.z);
		Color white = new Color(0f, 0f, 0f, 0f);
		white = HSVColorUtility.HSVToRGB(vector2.x, vector2.y, vector.z);
		white.a = inColor.a;
		return white;
	}

	public static Color adjustAlpha(Color thisColor, float thisAlpha)
	{
		return new Color(thisColor.r, thisColor.g, thisColor.b, thisAlpha);
	}

	/// <summary>
	/// Gives 0 for mid grey and 1 when every channel is 0 or 1; white and black both give 1.
	/// </summary>
	public static float colorIntensity(Color sourceColor)
	{
		float num = Mathf.Abs(sourceColor.r * 2f - 1f);
		float num2 = Mathf.Abs(sourceColor.g * 2f - 1f);
		float num3 = Mathf.Abs(sourceColor.b * 2f - 1f);
		return (num + num2 + num3) / 3f;
	}

	public static Color colorMatchOnGrayTexture(Color sourceColor, float grayValue)
	{
		Vector3 vector = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out vector.x, out vector.y, out vector.z);
		Color color = sourceColor * grayValue;
		Vector3 vector2 = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(color, out vector2.x, out vector2.y, out vector2.z);
		Vector3 vector3 = new Vector3(0f, 0f, 0f);
		vector3.x = vector.x - vector2.x;
		vector3.y = vector.y - vector2.y;
		vector3.z = vector.z - vector2.z;
		Vector3 vector4 = new Vector3(0f, 0f, 0f);
		vector4.x = Mathf.Clamp01(vector.x + vector3.x);
		vector4.y = Mathf.Clamp01(vector.y + vector3.y);
		// grayValue must not be zero, or this divides by zero.
		vector4.z = Mathf.Clamp01(vector.z + vector3.z * (1f / grayValue));
		Color white = new Color(0f, 0f, 0f, 0f);
		white = HSVColorUtility.HSVToRGB(vector4.x, vector4.y, vector4.z);
		white.a = sourceColor.a;
		return white;
	}

	public static Color adjustLumToGrayValue(Color sourceColor, float targetGV)
	{
		Vector3 vector = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out vector.x, out vector.y, out vector.z);
		Color white = new Color(0f, 0f, 0f, 0f);
		white = HSVColorUtility.HSVToRGB(vector.x, vector.y, Mathf.Clamp01(targetGV));
		white.a = sourceColor.a;
		return white;
	}

	public static Color adjustLumHSV(Color sourceColor, float lumPct)
	{
		Vector3 vector = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out vector.x, out vector.y, out vector.z);
		// Above 1, lumPct moves V toward 1 by that fraction of the gap; below 1 it moves V toward
		// 0. For V = 0.6 and lumPct 1.5, V becomes 0.6 + 0.4 * 0.5 = 0.8.
		float num = 1f - vector.z;
		float num2 = vector.z;
		float num3 = 1f;
		if (lumPct > 1f)
		{
			lumPct -= 1f;
			num3 = num * lumPct;
		}
		else if (lumPct < 1f)
		{
			lumPct = 1f - lumPct;
			num3 = -num2 * lumPct;
		}
		else
		{
			return sourceColor;
		}
		Color white = new Color(0f, 0f, 0f, 0f);
		white = HSVColorUtility.HSVToRGB(vector.x, vector.y, Mathf.Clamp01(vector.z + num3));
		white.a = sourceColor.a;
		return white;
	}

	public Color adjustLumHSVInvert(Color sourceColor, float lumPct)
	{
		// This mirrors the percentage around 1, so 1.2 becomes 0.8.
		float num = 2f - lumPct;
		return HSVColorUtility.adjustLumHSV(sourceColor, num);
	}

	public static Color popLumHSV(Color sourceColor, float popAmt, bool alsoModSat = false)
	{
		Vector3 vector = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out vector.x, out vector.y, out vector.z);
		Color white = new Color(0f, 0f, 0f, 0f);
		white = HSVColorUtility.HSVToRGB(vector.x, vector.y, Mathf.Clamp01(vector.z + popAmt));
		white.a = sourceColor.a;
		if (alsoModSat)
		{
			// Brightness that overflows past 1 is taken off saturation, so a strong pop washes the
			// colour toward white.
			float num = 0f;
			if (vector.z + popAmt > 1f)
			{
				num = vector.z + popAmt - 1f;
			}
			Vector3 vector2 = new Vector3(0f, 0f, 0f);
			HSVColorUtility.RGBToHSV(white, out vector2.x, out vector2.y, out vector2.z);
			white = HSVColorUtility.HSVToRGB(vector2.x, Mathf.Clamp01(vector2.y - num), vector2.z);
		}
		return white;
	}

	public static Color adjustSatHSV(Color sourceColor, float satPct)
	{
		Vector3 vector = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out vector.x, out vector.y, out vector.z);
		// Works the same way as adjustLumHSV, but on saturation.
		float num = 1f - vector.y;
		float num2 = vector.y;
		float num3 = 1f;
		if (satPct > 1f)
		{
			satPct -= 1f;
			num3 = num * satPct;
		}
		else if (satPct < 1f)
		{
			satPct = 1f - satPct;
			num3 = -num2 * satPct;
		}
		else
		{
			return sourceColor;
		}
		Color white = new Color(0f, 0f, 0f, 0f);
		white = HSVColorUtility.HSVToRGB(vector.x, Mathf.Clamp01(vector.y + num3), vector.z);
		white.a = sourceColor.a;
		return white;
	}

	public static Color OffsetHue(Color sourceColor, float offsetPct)
	{
		Vector3 vector = new Vector3(0f, 0f, 0f);
		HSVColorUtility.RGBToHSV(sourceColor, out vector.x, out vector.y, out vector.z);
		float num = vector.x;
		num += offsetPct;
		// Wraps values above 1 and below 0 back into the 0..1 range.
		if (num > 1f)
		{
			num = Mathf.Clamp01(num - 1f);
		}
		else if (num < 0f)
		{
			num = Mathf.Clamp01(num + 1f);
		}
		Color white = new Color(0f, 0f, 0f, 0f);
		white = HSVColorUtility.HSVToRGB(num, vector.y, vector.z);
		white.a = sourceColor.a;
		return white;
	}

	public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
	{
		// The largest channel picks the sector offset (0 red, 2 green, 4 blue); on ties red wins,
		// then green.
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

	private static void RGBToHSVHelper(float offset, float dominantcolor, float colorone, float colortwo, out float H, out float S, out float V)
	{
		V = dominantcolor;
		if (V != 0f)
		{
			float num = 0f;
			if (colorone > colortwo)
			{
				num = colortwo;
			}
			else
			{
				num = colorone;
			}
			float num2 = V - num;
			if (num2 != 0f)
			{
				S = num2 / V;
				// The hue is computed in sixths, then divided by 6 and wrapped into 0..1.
				H = offset + (colorone - colortwo) / num2;
			}
			else
			{
				S = 0f;
				// With equal max and min the colour is grey and this term is zero, so only the
				// offset stays.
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
		Color black = Color.black;
		float num = H * 6f;
		int num2 = Mathf.FloorToInt(num);
		float num3 = num - num2;
		float num4 = V * (1f - S);
		float num5 = V * (1f - S * num3);
		float num6 = V * (1f - S * (1f - num3));
		// The index is shifted by one so that a hue just below 0 (case 0) or at or above 1 (cases
		// 6 and 7) still maps to a colour; a hue outside those cases leaves black.
		switch (num2 + 1)
		{
		case 0:
			black.r = V;
			black.g = num4;
			black.b = num5;
			break;
		case 1:
			black.r = V;
			black.g = num6;
			black.b = num4;
			break;
		case 2:
			black.r = num5;
			black.g = V;
			black.b = num4;
			break;
		case 3:
			black.r = num4;
			black.g = V;
			black.b = num6;
			break;
		case 4:
			black.r = num4;
			black.g = num5;
			black.b = V;
			break;
		case 5:
			black.r = num6;
			black.g = num4;
			black.b = V;
			break;
		case 6:
			black.r = V;
			black.g = num4;
			black.b = num5;
			break;
		case 7:
			black.r = V;
			black.g = num6;
			black.b = num4;
			break;
		}
		black.r = Mathf.Clamp(black.r, 0f, 1f);
		black.g = Mathf.Clamp(black.g, 0f, 1f);
		black.b = Mathf.Clamp(black.b, 0f, 1f);
		return black;
	}
}
