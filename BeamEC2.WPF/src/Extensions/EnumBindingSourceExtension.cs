/*
 * A XAML markup extension that provides the values of an enum type. The EnumType setter unwraps
 * Nullable and rejects any type that is not an enum.
 */
namespace BeamEC2.WPF.Extensions;

public class EnumBindingSourceExtension : MarkupExtension
{
	private Type? _enumType;

	public Type? EnumType
	{
		get => _enumType;
		set
		{
			if (value == _enumType)
				return;

			if (value != null)
			{
				var enumType = Nullable.GetUnderlyingType(value) ?? value;
				if (!enumType.IsEnum)
					throw new ArgumentException("Type must be for an Enum.");
			}

			_enumType = value;
		}
	}

	public EnumBindingSourceExtension(Type enumType)
	{
		EnumType = enumType;
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		if (_enumType == null)
			throw new InvalidOperationException("The EnumType must be specified.");

		var actualEnumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
		var enumValues = Enum.GetValues(actualEnumType);

		// A nullable enum type gets one extra leading slot, which holds the enum's zero value. For
		// example, three members give a four-element array.
		if (actualEnumType == _enumType)
			return enumValues;

		Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
		enumValues.CopyTo(tempArray, 1);
		return tempArray;
	}
}
