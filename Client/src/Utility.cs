using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using TickShared;
using UnityEngine;

/// <summary>
/// Helpers shared by the client: typed reads of parsed JSON config, starting armies, button art,
/// username and email checks, and small vector and texture routines.
/// </summary>
public static class Utility
{
	/// <summary>
	/// A null dictionary, a missing key or a null value gives the default. JSON numbers are
	/// converted to the asked number type, and JSON arrays to the asked array type element by
	/// element.
	/// </summary>
	public static T GetValue<T>(this Dictionary<string, object> dict, string key, T defaultValue = default(T))
	{
		object value;
		if (dict == null || !dict.TryGetValue(key, out value) || value == null)
		{
			return defaultValue;
		}
		return (T)ConvertValue(value, typeof(T));
	}

	private static object ConvertValue(object value, Type type)
	{
		if (value == null || type.IsInstanceOfType(value))
		{
			return value;
		}
		if (type.IsArray && value is IEnumerable)
		{
			Type elementType = type.GetElementType();
			object[] items = ((IEnumerable)value).Cast<object>().ToArray();
			Array array = Array.CreateInstance(elementType, items.Length);
			for (int i = 0; i < items.Length; i++)
			{
				array.SetValue(ConvertValue(items[i], elementType), i);
			}
			return array;
		}
		return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Sets the sprites the button shows when idle, hovered and pressed, and shows the idle one now.
	/// </summary>
	public static void UpdateUIImageButton(UIImageButton button, string normalSprite, string hoverSprite, string pressedSprite)
	{
		button.normalSprite = normalSprite;
		button.hoverSprite = hoverSprite;
		button.pressedSprite = pressedSprite;
		if (button.target != null)
		{
			button.target.spriteName = normalSprite;
		}
	}

	/// <summary>
	/// One starting unit per name, with no experience; gems[i], when given, are the gems of unit i.
	/// </summary>
	public static List<StartingUnit> CreateStartingUnits(List<string> unitNames, List<Gem>[] gems = null)
	{
		List<StartingUnit> units = new List<StartingUnit>();
		for (int i = 0; i < unitNames.Count; i++)
		{
			StartingUnit unit = new StartingUnit { Name = unitNames[i] };
			if (gems != null && i < gems.Length && gems[i] != null)
			{
				unit.Gems = gems[i];
			}
			units.Add(unit);
		}
		return units;
	}

	/// <summary>
	/// Starting units from inventory units: their id, experience and the inventory gems they hold,
	/// in the order of the unit's gem ids.
	/// </summary>
	public static List<StartingUnit> CreateStartingUnitsFromInventoryUnits(List<TickApi.Unit> inventoryUnits)
	{
		List<StartingUnit> units = new List<StartingUnit>();
		foreach (TickApi.Unit inventoryUnit in inventoryUnits)
		{
			StartingUnit unit = new StartingUnit { Name = inventoryUnit.UnitId, Xp = (uint)inventoryUnit.Xp };
			if (ArmyManagement.Inventory != null)
			{
				foreach (byte[] gemId in inventoryUnit.GemIds)
				{
					TickApi.Gem gem = ArmyManagement.Inventory.Gems.Find(g => g.Id.SequenceEqual(gemId));
					if (gem != null)
					{
						unit.Gems.Add(GemData.ConvertApiGemToSharedGem(gem));
					}
				}
			}
			units.Add(unit);
		}
		return units;
	}

	/// <summary>
	/// Fills the part of the rectangle inside the texture; pixels are rows of size.X from the
	/// bottom, as Texture2D.SetPixels takes them.
	/// </summary>
	public static void DrawRect(Color[] pixels, Vector2i size, Color color, Rect rect)
	{
		int xMin = Mathf.Max(0, Mathf.RoundToInt(rect.xMin));
		int xMax = Mathf.Min(size.X, Mathf.RoundToInt(rect.xMax));
		int yMin = Mathf.Max(0, Mathf.RoundToInt(rect.yMin));
		int yMax = Mathf.Min(size.Y, Mathf.RoundToInt(rect.yMax));
		for (int y = yMin; y < yMax; y++)
		{
			for (int x = xMin; x < xMax; x++)
			{
				pixels[y * size.X + x] = color;
			}
		}
	}

	public static List<string> ConvertToDisplayNames(List<StartingUnit> units)
	{
		return units.ConvertAll(unit => ResourceManager.GetClientUnitStats(unit.Name).DisplayName);
	}

	/// <summary>
	/// A name of only spaces is refused here; any other name is sent to the server to ask whether
	/// the user exists, and stays Waiting until the page handles the reply.
	/// </summary>
	public static TextField.ValidationStatus UsernameValidator(string text, UILabel errorLabel)
	{
		if (text.Trim().Length == 0)
		{
			errorLabel.SetFormat("error_username_blank");
			return TextField.ValidationStatus.Invalid;
		}
		TickApi.ServerInbound request = RequestFactory.CreateUserRequest(TickApi.MmppUser.FunctionEnum.UserExists);
		request.MmppUser.UserExists.Username = text;
		GameSocket.Send(request);
		return TextField.ValidationStatus.Waiting;
	}

	/// <summary>
	/// An empty list gives zero.
	/// </summary>
	public static Vector2 Vector2Average(List<Vector2> points)
	{
		Vector2 sum = Vector2.zero;
		foreach (Vector2 point in points)
		{
			sum += point;
		}
		return points.Count > 0 ? sum / points.Count : sum;
	}

	/// <summary>
	/// The first run of digits in the text, e.g. 12 for "unit_12"; 0 when there is none.
	/// </summary>
	public static int ExtractNumber(string text)
	{
		Match match = Regex.Match(text, "[0-9]+");
		return match.Success ? int.Parse(match.Value) : 0;
	}

	public static bool IsEmailFormat(string text)
	{
		return Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
	}

	/// <summary>
	/// Lower-case hex MD5 of the text's UTF-8 bytes.
	/// </summary>
	public static string Md5Sum(string text)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
			StringBuilder builder = new StringBuilder();
			foreach (byte b in hash)
			{
				builder.Append(b.ToString("x2"));
			}
			return builder.ToString();
		}
	}

	/// <summary>
	/// Shears the camera's perspective so that lines running away from it meet at the given point in
	/// normalised device coordinates instead of the centre of the screen.
	/// </summary>
	public static void SetVanishingPoint(Camera camera, Vector2 vanishingPoint)
	{
		Matrix4x4 projection = camera.projectionMatrix;
		projection.m02 = -vanishingPoint.x;
		projection.m12 = -vanishingPoint.y;
		camera.projectionMatrix = projection;
	}

	public static Vector2 ClosestPointInRect(Vector2 point, Rect rect)
	{
		return new Vector2(Mathf.Clamp(point.x, rect.xMin, rect.xMax), Mathf.Clamp(point.y, rect.yMin, rect.yMax));
	}
}
