namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util {

    using System;
    using System.Globalization;
    using Intuit.Jalrato.Foundations.Portability;
    using Intuit.Jalrato.Foundations.Portability.Util;

    /// <summary>
    /// Maps dynamic property values and positions to their persisted form.
    /// </summary>
    /// <remarks>
    /// Each dynamic position has one persisted value per storage kind, named after the kind and
    /// the position, e.g. "StringValue3" or "DecimalValue0":
    /// Boolean -> BooleanValue (bool); Integer, Long and Date -> LongValue (long, Date as
    /// milliseconds); Double -> DoubleValue (double); Decimal, ItemizableDecimal and Money with a
    /// precision up to 18 -> DecimalValue (decimal); String, UniqueId and decimals with a larger
    /// precision -> StringValue (text; decimals with exactly scale fraction digits).
    /// </remarks>
    public static class SpcfDynamicEntityDataConversionUtilities {

        /// <summary>
        /// Largest decimal precision persisted as a number; larger ones are persisted as text.
        /// </summary>
        private const int sMaxNumericPrecision = 18;

        /// <summary>
        /// Prefix of the names used by the native filter.
        /// </summary>
        private const string sNativeFilterPrefix = "P.";

        /// <summary>
        /// How a value is persisted; the name is also the start of the persisted property name.
        /// </summary>
        private enum StorageKind {
            Boolean,
            Long,
            Double,
            Decimal,
            String
        }

        /// <summary>
        /// Converts a comparison value to the type its property's value is persisted as.
        /// </summary>
        /// <param name="actualType">Actual type of the dynamic property.</param>
        /// <param name="value">Comparison value; null is returned as null.</param>
        /// <param name="precision">Precision constraint of the property.</param>
        /// <param name="scale">Scale constraint of the property.</param>
        /// <returns>The value as bool, long, double, decimal or string.</returns>
        public static object ConvertComparisonValueToActualPersistedType(Type actualType, object value, int precision, int scale) {
            if (value == null) {
                return null;
            }
            switch (GetStorageKind(actualType, precision)) {
                case StorageKind.Boolean:
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case StorageKind.Long:
                    if (value is SpcfCalendar) {
                        return ((SpcfCalendar)value).TimeInMilliseconds;
                    }
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case StorageKind.Double:
                    if (value is IConvertible) {
                        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    return Double.Parse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
                case StorageKind.Decimal:
                    return ToDecimal(value);
                default:
                    if (actualType == typeof(string) || actualType == typeof(SpcfUniqueId)) {
                        return value.ToString();
                    }
                    return ToDecimalText(ToDecimal(value), scale);
            }
        }

        /// <summary>
        /// Builds the persisted property name of a dynamic position, e.g. "StringValue3", or
        /// "P.StringValue3" when <paramref name="nativeFilterPrefix"/> is true.
        /// </summary>
        /// <param name="actualType">Actual type of the dynamic property.</param>
        /// <param name="dynamicPosition">Dynamic position of the property, zero or more.</param>
        /// <param name="precision">Precision constraint of the property.</param>
        /// <param name="nativeFilterPrefix">Whether to start the name with "P.".</param>
        public static string GetPropertyNameForQuery(Type actualType, int dynamicPosition, int precision, bool nativeFilterPrefix) {
            StorageKind kind = GetStorageKind(actualType, precision);
            if (dynamicPosition < 0) {
                throw new SpcfIllegalArgumentException("Dynamic position " + dynamicPosition + " is not assigned", 0, 0,
                                                       SpcfArchitectureModuleEnum.DataAccess.Id);
            }
            string name = kind.ToString() + "Value" + dynamicPosition.ToString(CultureInfo.InvariantCulture);
            return nativeFilterPrefix ? sNativeFilterPrefix + name : name;
        }

        /// <summary>
        /// Gets how values of the given type and precision are persisted.
        /// </summary>
        private static StorageKind GetStorageKind(Type actualType, int precision) {
            if (actualType == typeof(bool)) {
                return StorageKind.Boolean;
            }
            if (actualType == typeof(int) || actualType == typeof(long) || actualType == typeof(SpcfCalendar)) {
                return StorageKind.Long;
            }
            if (actualType == typeof(double)) {
                return StorageKind.Double;
            }
            if (actualType == typeof(SpcfDecimal) || actualType == typeof(SpcfItemizableDecimal) || actualType == typeof(SpcfMoney)) {
                return precision <= sMaxNumericPrecision ? StorageKind.Decimal : StorageKind.String;
            }
            if (actualType == typeof(string) || actualType == typeof(SpcfUniqueId)) {
                return StorageKind.String;
            }
            throw new SpcfIllegalArgumentException("Type '" + actualType + "' is not a dynamic property value type", 0, 0,
                                                   SpcfArchitectureModuleEnum.DataAccess.Id);
        }

        /// <summary>
        /// Converts a number (an itemizable decimal by its original value) to a decimal.
        /// </summary>
        private static decimal ToDecimal(object value) {
            if (value is SpcfItemizableDecimal) {
                value = ((SpcfItemizableDecimal)value).OriginalValue;
            }
            if (value is IConvertible) {
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            return Decimal.Parse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text form of a decimal with exactly <paramref name="scale"/> fraction digits, as
        /// persisted; a value with more fraction digits than that keeps its own digits, so it
        /// matches no persisted value.
        /// </summary>
        private static string ToDecimalText(decimal value, int scale) {
            if (Decimal.Round(value, scale) == value) {
                return value.ToString("F" + scale.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
