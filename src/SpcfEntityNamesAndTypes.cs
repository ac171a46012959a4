/*
 * Checks and builds the text names and type strings the data-access entity layer uses, and parses
 * those type strings back into their parts or into runtime types. Names come in two kinds: strict
 * identifiers that begin with an uppercase letter, and free-form dynamic names that only have to
 * avoid double quotes and hold a non-space character. Lookup names add a "_model_extension_",
 * "dyn_" or "cust_" prefix, and PrettyPrint turns that prefix back into a label. A type string is
 * a bare basic type name, a static form of
 * AssemblyName/ModelNamespace/ModelName/TypeNamespace/TypeName parts, or a dynamic form with a
 * quoted Name and ModelName plus a ModelVersion; the last two may end with ", CollectionType=...".
 * The type-string accessors sort their input with IsValidTypeString, directly or through a helper,
 * before slicing it at key positions, and they throw SpcfInvalidSyntaxException for text of no
 * known form.
 */
using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Reflect;
using Intuit.Jalrato.Foundations.Portability.Text;
using Intuit.Jalrato.Foundations.Portability.Text.RegularExpressions;
using Intuit.Jalrato.Foundations.Portability.Util;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    /// <summary>
    /// Holds static naming rules only. The only state is constants and static readonly patterns,
    /// built during type initialization in declaration order.
    /// </summary>
    public sealed class SpcfEntityNamesAndTypes
    {
        /// <summary>
        /// Private, so no instance can be created; every member is static.
        /// </summary>
        private SpcfEntityNamesAndTypes()
        {
        }

        /// <summary>
        /// Exposes the raw anchored pattern text so callers can quote or reuse it; the same text is
        /// compiled into PropertyNamePattern below.
        /// </summary>
        public static String PropertyNamePatternString { get { return PropertyNameStringPattern; } }
        /// <summary>
        /// One uppercase ASCII letter, then letters or digits: "Amount2" passes, while "amount",
        /// "2Amount", "Net_Amount" and the empty string fail. Static readonly initializers run in
        /// textual order, so this field must stay above PropertyNamePattern, which reads it.
        /// </summary>
        private static readonly String PropertyNameStringPattern = "^[A-Z][a-zA-Z0-9]*$";
        private static readonly SpcfPattern PropertyNamePattern = SpcfPattern.CreateInstance(PropertyNameStringPattern);

        public static String ModelNamePatternString { get { return ModelNameStringPattern; } }
        /// <summary>
        /// Same rule as property names. Being const, it is readable by ModelNamePattern whatever
        /// the declaration order.
        /// </summary>
        public const String ModelNameStringPattern = "^[A-Z][a-zA-Z0-9]*$";
        private static readonly SpcfPattern ModelNamePattern = SpcfPattern.CreateInstance(ModelNameStringPattern);
        
        public static String ExtensionNamePatternString { get { return ExtensionNameStringPattern; } }
        /// <summary>
        /// Extension names follow the same rule, so no part of an extension lookup name can hold an
        /// underscore. That is what lets PrettyPrint turn every underscore back into a dot without
        /// ambiguity.
        /// </summary>
        public const String ExtensionNameStringPattern = "^[A-Z][a-zA-Z0-9]*$";
        private static readonly SpcfPattern ExtensionNamePattern = SpcfPattern.CreateInstance(ExtensionNameStringPattern);

        public static String DynamicEntityTypeNamePatternString { get { return DynamicEntityTypeNameStringPattern; } }
        /// <summary>
        /// Any text with no double quote and at least one non-space character: "Invoice Line" and "
        /// x " pass, while "", "   " and anything holding '"' fail. The text is left unanchored
        /// because it is also placed between quotes inside the dynamic type-string pattern; the
        /// anchored copy on the next line checks a standalone name.
        /// </summary>
        private const String DynamicEntityTypeNameStringPattern = "[^\"]*[^ \"]+[^\"]*";
        private static readonly SpcfPattern DynamicEntityTypeNamePattern = SpcfPattern.CreateInstance("^" + DynamicEntityTypeNameStringPattern + "$");

        public static String DynamicPropertyNamePatternString { get { return DynamicPropertyNameStringPattern; } }
        /// <summary>
        /// Dynamic property names use the same quote-free, not-all-spaces rule as dynamic entity
        /// type names.
        /// </summary>
        private const String DynamicPropertyNameStringPattern = "[^\"]*[^ \"]+[^\"]*";
        private static readonly SpcfPattern DynamicPropertyNamePattern = SpcfPattern.CreateInstance("^" + DynamicPropertyNameStringPattern + "$");

        /// <summary>
        /// Prefix that turns a dynamic specialization property name into its lookup name. It is
        /// lowercase, so it can never begin a standard property name, which must start with an
        /// uppercase letter.
        /// </summary>
        public const String DynamicSpecializationLookupNamePrefix = "dyn_";

        /// <summary>
        /// Prefix for custom field lookup names. Like "dyn_", it cannot collide with a standard
        /// property name.
        /// </summary>
        public const String CustomFieldLookupNamePrefix = "cust_";

        public static String DynamicModelNamePatternString { get { return DynamicModelNameStringPattern; } }
        /// <summary>
        /// Dynamic model names share the dynamic-name rule and are likewise placed unanchored
        /// between quotes in the dynamic type-string pattern.
        /// </summary>
        private const String DynamicModelNameStringPattern = "[^\"]*[^ \"]+[^\"]*";
        private static readonly SpcfPattern DynamicModelNamePattern = SpcfPattern.CreateInstance("^" + DynamicModelNameStringPattern + "$");

        /// <summary>
        /// Key of the optional collection suffix at the end of static and dynamic type strings, as
        /// in ", CollectionType=List".
        /// </summary>
        private const String CollectionTypeIndicator = "CollectionType=";
        private const String ListString = "List";
        private const String SetString = "Set";
        private const String OrderedSetString = "OrderedSet";
        private const String TaggedValueSetString = "TaggedValueSet";
        /// <summary>
        /// The keyword written into type strings for tagged-value lists is "TaggedList";
        /// GetCollectionTypeFromTypeString compares against this value.
        /// </summary>
        private const String TaggedValueListString = "TaggedList";
        private const String StringKeyedMapString = "StringMap";
        /// <summary>
        /// Alternation of the six collection keywords a type string may end with.
        /// </summary>
        private const String SupportedCollectionTypes = "(" + SetString + "|" + OrderedSetString + "|" + ListString + "|" + TaggedValueSetString + "|" + TaggedValueListString + "|" + StringKeyedMapString + ")";
        /// <summary>
        /// Only List and OrderedSet count as ordered for HasOrderedCollectionType; Set, the
        /// tagged-value collections and StringMap do not.
        /// </summary>
        private const String OrderedCollectionTypes = "(" + ListString + "|" + OrderedSetString + ")";

        /// <summary>
        /// Optional suffix appended to both the static and the dynamic type-string pattern, so at
        /// most one collection keyword may follow the last regular part.
        /// </summary>
        private const String CollectionTypeStringPattern = "(, " + CollectionTypeIndicator + SupportedCollectionTypes + ")?";
        /// <summary>
        /// The leading ".*" accepts any prefix. Callers check that the prefix is a valid static or
        /// dynamic string before applying this pattern.
        /// </summary>
        private const String HasCollectionTypeStringPattern = ".*, " + CollectionTypeIndicator + SupportedCollectionTypes;
        private const String HasOrderedCollectionTypeStringPattern = ".*, " + CollectionTypeIndicator + OrderedCollectionTypes;
        /// <summary>
        /// Anchored so the keyword must end the string: "..., CollectionType=Set" matches, while
        /// "..., CollectionType=Sets" does not.
        /// </summary>
        private static readonly SpcfPattern HasCollectionTypePattern = SpcfPattern.CreateInstance("^" + HasCollectionTypeStringPattern + "$");
        private static readonly SpcfPattern HasOrderedCollectionTypePattern = SpcfPattern.CreateInstance("^" + HasOrderedCollectionTypeStringPattern + "$");

        /// <summary>
        /// Null gives false instead of an exception; the empty string fails because the pattern
        /// needs a leading letter.
        /// </summary>
        public static bool IsValidPropertyName(String propertyName)
        {
            if (propertyName == null) return false;
            return PropertyNamePattern.Matcher(propertyName).Find();
        }

        /// <summary>
        /// A standard property's lookup name is the property name itself, so this method only
        /// validates. Null or blank input goes to SpcfParamValidator, and a name that breaks the
        /// property syntax raises SpcfInvalidSyntaxException quoting the pattern.
        /// </summary>
        public static String CreateStandardPropertyLookupName(String propertyName)
        {
            SpcfParamValidator.CheckIsNotNullOrBlankString(propertyName, "propertyName", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidPropertyName(propertyName)) throw new SpcfInvalidSyntaxException("'" + propertyName + "' does not match syntax for Property names: '" + PropertyNameStringPattern + "'");
            return propertyName;
        }

        public static bool IsValidModelName(String modelName)
        {
            if (modelName == null) return false;
            return ModelNamePattern.Matcher(modelName).Find();
        }

        public static bool IsValidExtensionName(String extensionName)
        {
            if (extensionName == null) return false;
            return ExtensionNamePattern.Matcher(extensionName).Find();
        }

        /// <summary>
        /// Builds "_" + model + "_" + extension, so ("Payroll", "Tax") gives "_Payroll_Tax". Both
        /// parts are validated first, which keeps underscores out of them and keeps the result
        /// splittable.
        /// </summary>
        public static String CreateUnambiguousExtensionName(String simpleModelNameOrModelAlias, String simpleExtensionName)
        {
            SpcfParamValidator.CheckIsNotNullOrBlankString(simpleModelNameOrModelAlias, "simpleModelNameOrModelAlias", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNullOrBlankString(simpleExtensionName, "simpleExtensionName", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidModelName(simpleModelNameOrModelAlias)) throw new SpcfInvalidSyntaxException("'" + simpleModelNameOrModelAlias + "' does not match syntax for model names or model aliases: '" + ModelNameStringPattern + "'");
            if (!IsValidExtensionName(simpleExtensionName)) throw new SpcfInvalidSyntaxException("'" + simpleExtensionName + "' does not match syntax for Extension names: '" + ExtensionNameStringPattern + "'");
            return "_" + simpleModelNameOrModelAlias + "_" + simpleExtensionName;
        }

        /// <summary>
        /// Appends the property to the extension's unambiguous name: ("Rate", "Payroll", "Tax")
        /// gives "_Payroll_Tax_Rate". The property name is checked before the model and extension
        /// names, so a bad property name is reported first.
        /// </summary>
        public static String CreateExtensionPropertyLookupName(String propertyName, String simpleModelNameOrModelAlias, String simpleExtensionName)
        {
            SpcfParamValidator.CheckIsNotNullOrBlankString(propertyName, "propertyName", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidPropertyName(propertyName)) throw new SpcfInvalidSyntaxException("'" + propertyName + "' does not match syntax for Extension Property names: '" + PropertyNameStringPattern + "'");
            return CreateUnambiguousExtensionName(simpleModelNameOrModelAlias, simpleExtensionName) + "_" + propertyName;
        }

        /// <summary>
        /// Null gives false; whitespace-only text fails the pattern.
        /// </summary>
        public static bool IsValidDynamicEntityTypeName(String dynamicEntityTypeName)
        {
            if (dynamicEntityTypeName == null) return false;
            return DynamicEntityTypeNamePattern.Matcher(dynamicEntityTypeName).Find();
        }
        
        /// <summary>
        /// Null gives false; whitespace-only text or text holding a double quote fails.
        /// </summary>
        public static bool IsValidDynamicPropertyName(String dynamicPropertyName)
        {
            if (dynamicPropertyName == null) return false;
            return DynamicPropertyNamePattern.Matcher(dynamicPropertyName).Find();
        }
        
        /// <summary>
        /// Dynamic property names may contain spaces and punctuation, so the lookup name is just
        /// the prefix plus the name: "Ship Date" becomes "dyn_Ship Date".
        /// </summary>
        public static String CreateDynamicSpecializationPropertyLookupName(String propertyName)
        {
            SpcfParamValidator.CheckIsNotNullOrBlankString(propertyName, "propertyName", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidDynamicPropertyName(propertyName)) throw new SpcfInvalidSyntaxException("'" + propertyName + "' does not match syntax for Dynamic Specialization Property names: '" + DynamicPropertyNameStringPattern + "'");
            return DynamicSpecializationLookupNamePrefix + propertyName;
        }
        
        /// <summary>
        /// Custom fields use the dynamic property name syntax with the "cust_" prefix: "Region"
        /// becomes "cust_Region".
        /// </summary>
        public static String CreateCustomFieldLookupName(String propertyName)
        {
            SpcfParamValidator.CheckIsNotNullOrBlankString(propertyName, "propertyName", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidDynamicPropertyName(propertyName)) throw new SpcfInvalidSyntaxException("'" + propertyName + "' does not match syntax for Custom Field names: '" + DynamicPropertyNameStringPattern + "'");
            return CustomFieldLookupNamePrefix + propertyName;
        }

        /// <summary>
        /// Turns a bare property name or a lookup name into a label by testing its prefix; the
        /// argument must not be null, since StartsWith is called on it directly. With a leading
        /// underscore, the underscore is dropped and the rest becomes dotted: "_Payroll_Tax_Rate"
        /// gives "Extension Property 'Payroll.Tax.Rate'". "dyn_" and "cust_" inputs have the prefix
        /// removed, and anything else is shown as a plain property.
        /// </summary>
        public static String PrettyPrint(String propertyNameOrLookupName)
        {
            if (propertyNameOrLookupName.StartsWith("_"))
                return "Extension Property '" + propertyNameOrLookupName.Substring(1).Replace('_', '.') + "'";
            else if (propertyNameOrLookupName.StartsWith(DynamicSpecializationLookupNamePrefix))
                return "Dynamic Specialization Property '" + propertyNameOrLookupName.Substring(DynamicSpecializationLookupNamePrefix.Length) + "'";
            else if (propertyNameOrLookupName.StartsWith(CustomFieldLookupNamePrefix))
                return "Custom Field '" + propertyNameOrLookupName.Substring(CustomFieldLookupNamePrefix.Length) + "'";
            else
                return "Property '" + propertyNameOrLookupName + "'";
        }
        
        /// <summary>
        /// Null gives false; dynamic model names follow the quote-free, not-all-spaces rule.
        /// </summary>
        public static bool IsValidDynamicModelName(String dynamicModelName)
        {
            if (dynamicModelName == null) return false;
            return DynamicModelNamePattern.Matcher(dynamicModelName).Find();
        }
        
        /// <summary>
        /// The eleven basic type keywords. BasicTypesPattern anchors them, so "Integer" matches but
        /// "Integer, CollectionType=List" does not, which is why basic types never carry a
        /// collection suffix. The keyword constants are declared further down; being const, they
        /// are readable here.
        /// </summary>
        private const String BasicTypesStringPattern = "(" + BooleanString + "|" + IntegerString + "|" + LongString + "|" + DoubleString + "|" + DecimalString + "|" + ItemizableDecimalString + "|" + StringString + "|" + DateString + "|" + UniqueIdString + "|" + MoneyString + "|" + LargeTextString + ")";
        private static readonly SpcfPattern BasicTypesPattern = SpcfPattern.CreateInstance('^' + BasicTypesStringPattern + '$');

        /// <summary>
        /// Keys of the key=value parts of static and dynamic type strings. Parsing finds each value
        /// by locating its key with IndexOf and stepping past it. "ModelName=" is not a substring
        /// of "ModelNamespace=", nor is "TypeName=" one of "TypeNamespace=", so each lookup lands
        /// on its own key.
        /// </summary>
        private const String AssemblyNameIndicator = "AssemblyName=";
        private const String ModelNamespaceIndicator = "ModelNamespace=";
        private const String ModelNameIndicator = "ModelName=";
        private const String TypeNamespaceIndicator = "TypeNamespace=";
        private const String TypeNameIndicator = "TypeName=";
        /// <summary>
        /// Key of the quoted type name in dynamic type strings.
        /// </summary>
        private const String DynamicTypeNameIndicator = "Name=";
        private const String ModelVersionIndicator = "ModelVersion=";
        /// <summary>
        /// Written only by CreateMinorVersionWithIndicator; DynamicTypesPattern has no place for
        /// this part.
        /// </summary>
        private const String MinorVersionIndicator = "MinorVersion=";
        /// <summary>
        /// Static-form type string of the base entity type. Its TypeNamespace is empty, so
        /// GetFullTypeNameFromTypeString joins just the model namespace, ModelName and TypeName
        /// with dots.
        /// </summary>
        private const String sEntityTypeString = "AssemblyName=Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity, ModelNamespace=Intuit.Jalrato.Foundations.Subsystem.DataAccess, ModelName=Entity, TypeNamespace=, TypeName=SpcfEntity";

        public static String EntityTypeString { get { return sEntityTypeString; } }

        /// <summary>
        /// Holds the same static-form text as EntityTypeString, not the quoted dynamic form, so
        /// IsDynamicTypeString returns false for it.
        /// </summary>
        public const String DynamicEntityTypeString = sEntityTypeString;
        
        /// <summary>
        /// A dotted name in which every segment starts with an uppercase letter, or nothing at all
        /// through the empty branch after '|', so "AssemblyName=, ..." is accepted.
        /// </summary>
        private static readonly String AssemblyNameStringPattern = "AssemblyName=([A-Z][a-zA-Z0-9]*([.][A-Z][a-zA-Z0-9]*)*|)";
        /// <summary>
        /// ModelNamespace may be empty, but ModelName must be a dotted name of at least one
        /// segment.
        /// </summary>
        private static readonly String ModelNamespaceAndNameStringPattern = "ModelNamespace=([A-Z][a-zA-Z0-9]*([.][A-Z][a-zA-Z0-9]*)*|), ModelName=[A-Z][a-zA-Z0-9]*([.][A-Z][a-zA-Z0-9]*)*";
        /// <summary>
        /// TypeNamespace may be empty; TypeName is a single segment with no dots.
        /// </summary>
        private static readonly String TypeNamespaceAndNameStringPattern = "TypeNamespace=([A-Z][a-zA-Z0-9]*([.][A-Z][a-zA-Z0-9]*)*|), TypeName=[A-Z][a-zA-Z0-9]*";
        /// <summary>
        /// The parts keep a fixed order joined by ", ". Parsing finds where each value ends as the
        /// next key's value start, minus that key's length, minus 2, so the order and the
        /// two-character separator must not change. These readonly strings must stay above this
        /// line because static initializers run top to bottom.
        /// </summary>
        private static readonly String StaticTypesPatternString = AssemblyNameStringPattern + ", " + ModelNamespaceAndNameStringPattern + ", " + TypeNamespaceAndNameStringPattern + CollectionTypeStringPattern;
        private static readonly SpcfPattern StaticTypesPattern = SpcfPattern.CreateInstance('^' + StaticTypesPatternString + '$');

        /// <summary>
        /// Combined patterns join the ToString() text of the single patterns with '|'. They are
        /// built after those patterns, which the textual order of the static initializers
        /// guarantees.
        /// </summary>
        private static readonly String BasicAndStaticTypesPatternString = BasicTypesPattern.ToString() + '|' + StaticTypesPattern.ToString();
        private static readonly SpcfPattern BasicAndStaticTypesPattern = SpcfPattern.CreateInstance(BasicAndStaticTypesPatternString);

        /// <summary>
        /// Dynamic form: Name="...", ModelName="...", ModelVersion=digits, then the optional
        /// collection suffix. Names are quoted because they may hold spaces and commas. The version
        /// is unsigned digits, so a negative version cannot match.
        /// </summary>
        private static readonly String DynamicTypeNameModelAndVersionStringPattern = "Name=\"" + DynamicEntityTypeNameStringPattern + "\", ModelName=\"" + DynamicModelNameStringPattern + "\", ModelVersion=[0-9]+" + CollectionTypeStringPattern;
        private static readonly SpcfPattern DynamicTypesPattern = SpcfPattern.CreateInstance('^' + DynamicTypeNameModelAndVersionStringPattern + '$');
        
        /// <summary>
        /// Static or dynamic, with no basic names; the collection methods use this test to accept
        /// anything that is not basic.
        /// </summary>
        private static readonly String StaticAndDynamicTypesPatternString = StaticTypesPattern.ToString() + '|' + DynamicTypesPattern.ToString();
        private static readonly SpcfPattern StaticAndDynamicTypesPattern = SpcfPattern.CreateInstance(StaticAndDynamicTypesPatternString);

        private static readonly String BasicAndDynamicTypesPatternString = BasicTypesPattern.ToString() + '|' + DynamicTypesPattern.ToString();
        private static readonly SpcfPattern BasicAndDynamicTypesPattern = SpcfPattern.CreateInstance(BasicAndDynamicTypesPatternString);

        /// <summary>
        /// Accepts any of the three forms.
        /// </summary>
        private static readonly String AllTypesPatternString = BasicTypesPattern.ToString() + '|' + StaticTypesPattern.ToString() + '|' + DynamicTypesPattern.ToString();
        private static readonly SpcfPattern AllTypesPattern = SpcfPattern.CreateInstance(AllTypesPatternString);
        
        /// <summary>
        /// Picks one of seven combined patterns from the three flags and reports whether the string
        /// matches it. Null gives false, and so do all three flags false. For example, (s, true,
        /// false, false) asks "is basic" and (s, false, true, true) asks "is static or dynamic".
        /// Methods below call it several times in a fixed order to sort their input.
        /// </summary>
        public static bool IsValidTypeString(String typeString, bool includeBasicTypes, bool includeStaticTypes, bool includeDynamicTypes)
        {
            if (typeString == null) return false;
            SpcfPattern pattern = null;
            if (includeBasicTypes)
            {
                if (includeStaticTypes)
                {
                    if (includeDynamicTypes)
                        pattern = AllTypesPattern;
                    else
                        pattern = BasicAndStaticTypesPattern;
                }
                else
                {
                    if (includeDynamicTypes)
                        pattern = BasicAndDynamicTypesPattern;
                    else
                        pattern = BasicTypesPattern;
                }
            }
            else
            {
                if (includeStaticTypes)
                {
                    if (includeDynamicTypes)
                        pattern = StaticAndDynamicTypesPattern;
                    else
                        pattern = StaticTypesPattern;
                }
                else
                {
                    if (includeDynamicTypes)
                        pattern = DynamicTypesPattern;
                }
            }
            // Null only when every flag was false.
            if (pattern == null) return false;
            return pattern.Matcher(typeString).Find();
        }

        /// <summary>
        /// Maps a basic keyword to a runtime type. Integer, Long and LargeText map to Int32, Int64
        /// and String; Decimal, ItemizableDecimal, Date, UniqueId and Money map to Spcf types. The
        /// rest fall through to "System." + keyword, so Boolean, Double and String become
        /// System.Boolean, System.Double and System.String. The only caller passes strings that
        /// matched the basic pattern.
        /// </summary>
        private static Type GetBasicType(String typeString)
        {
            if (String.CompareOrdinal(typeString, IntegerString) == 0) return SpcfClass.GetType("", "System.Int32", true);
            if (String.CompareOrdinal(typeString, LongString) == 0) return SpcfClass.GetType("", "System.Int64", true);
            if (String.CompareOrdinal(typeString, DecimalString) == 0) return typeof(SpcfDecimal);
            if (String.CompareOrdinal(typeString, ItemizableDecimalString) == 0) return typeof(SpcfItemizableDecimal);
            if (String.CompareOrdinal(typeString, DateString) == 0) return typeof(SpcfCalendar);
            if (String.CompareOrdinal(typeString, UniqueIdString) == 0) return typeof(SpcfUniqueId);
            if (String.CompareOrdinal(typeString, MoneyString) == 0) return typeof(SpcfMoney);
            if (String.CompareOrdinal(typeString, LargeTextString) == 0) return SpcfClass.GetType("", "System.String", true);
            else return SpcfClass.GetType("", "System." + typeString, true);
        }

        /// <summary>
        /// Basic strings return false before anything else. Strings that are neither static nor
        /// dynamic, null included, throw SpcfInvalidSyntaxException, and only then is the suffix
        /// tested. The basic test must come first: basic strings fail the static-or-dynamic test
        /// and would otherwise throw.
        /// </summary>
        public static bool HasCollectionType(String typeString)
        {
            if (IsValidTypeString(typeString, true, false, false))
                return false;
            if (!IsValidTypeString(typeString, false, true, true))
                throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
            return HasCollectionTypePattern.Matcher(typeString).Find();
        }

        /// <summary>
        /// Sorts input the same way as HasCollectionType, but is true only for a List or OrderedSet
        /// suffix.
        /// </summary>
        public static bool HasOrderedCollectionType(String typeString)
        {
            if (IsValidTypeString(typeString, true, false, false))
                return false;
            if (!IsValidTypeString(typeString, false, true, true))
                throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
            return HasOrderedCollectionTypePattern.Matcher(typeString).Find();
        }

        /// <summary>
        /// Appends ", CollectionType=List" to a static or dynamic type string. Basic keywords raise
        /// SpcfIllegalArgumentException, and unknown strings raise SpcfInvalidSyntaxException. For
        /// an input without a suffix, the result matches the same form with its optional suffix
        /// filled in.
        /// </summary>
        internal static String CreateListCollectionTypeString(String nonCollectionTypeString)
        {
            if (IsValidTypeString(nonCollectionTypeString, true, false, false))
                throw new SpcfIllegalArgumentException("Cannot create list-collection-type string for basic type '" + nonCollectionTypeString + "'", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidTypeString(nonCollectionTypeString, false, true, true))
                throw new SpcfInvalidSyntaxException("'" + nonCollectionTypeString + "' is not a valid type string");
            return nonCollectionTypeString + ", " + CollectionTypeIndicator + ListString;
        }

        /// <summary>
        /// Same checks as CreateListCollectionTypeString, appending the Set keyword.
        /// </summary>
        internal static String CreateSetCollectionTypeString(String nonCollectionTypeString)
        {
            if (IsValidTypeString(nonCollectionTypeString, true, false, false))
                throw new SpcfIllegalArgumentException("Cannot create set-collection-type string for basic type '" + nonCollectionTypeString + "'", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidTypeString(nonCollectionTypeString, false, true, true))
                throw new SpcfInvalidSyntaxException("'" + nonCollectionTypeString + "' is not a valid type string");
            return nonCollectionTypeString + ", " + CollectionTypeIndicator + SetString;
        }

        /// <summary>
        /// Same checks, appending OrderedSet, which HasOrderedCollectionType treats as ordered.
        /// </summary>
        internal static String CreateOrderedSetCollectionTypeString(String nonCollectionTypeString)
        {
            if (IsValidTypeString(nonCollectionTypeString, true, false, false))
                throw new SpcfIllegalArgumentException("Cannot create set-collection-type string for basic type '" + nonCollectionTypeString + "'", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidTypeString(nonCollectionTypeString, false, true, true))
                throw new SpcfInvalidSyntaxException("'" + nonCollectionTypeString + "' is not a valid type string");
            return nonCollectionTypeString + ", " + CollectionTypeIndicator + OrderedSetString;
        }

        /// <summary>
        /// Same checks, appending the TaggedValueSet keyword.
        /// </summary>
        internal static String CreateTaggedValueSetCollectionTypeString(String nonCollectionTypeString)
        {
            if (IsValidTypeString(nonCollectionTypeString, true, false, false))
                throw new SpcfIllegalArgumentException("Cannot create tagged-value-set collection-type string for basic type '" + nonCollectionTypeString + "'", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidTypeString(nonCollectionTypeString, false, true, true))
                throw new SpcfInvalidSyntaxException("'" + nonCollectionTypeString + "' is not a valid type string");
            return nonCollectionTypeString + ", " + CollectionTypeIndicator + TaggedValueSetString;
        }

        /// <summary>
        /// Same checks, appending the keyword "TaggedList".
        /// </summary>
        internal static String CreateTaggedValueListCollectionTypeString(String nonCollectionTypeString)
        {
            if (IsValidTypeString(nonCollectionTypeString, true, false, false))
                throw new SpcfIllegalArgumentException("Cannot create tagged-value-list collection-type string for basic type '" + nonCollectionTypeString + "'", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidTypeString(nonCollectionTypeString, false, true, true))
                throw new SpcfInvalidSyntaxException("'" + nonCollectionTypeString + "' is not a valid type string");
            return nonCollectionTypeString + ", " + CollectionTypeIndicator + TaggedValueListString;
        }

        /// <summary>
        /// Same checks, appending StringMap, which GetCollectionTypeFromTypeString maps to the
        /// two-parameter map interface.
        /// </summary>
        internal static String CreateStringKeyedMapCollectionTypeString(String nonCollectionTypeString)
        {

            if (IsValidTypeString(nonCollectionTypeString, true, false, false))
                throw new SpcfIllegalArgumentException("Cannot create set-collection-type string for basic type '" + nonCollectionTypeString + "'", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (!IsValidTypeString(nonCollectionTypeString, false, true, true))
                throw new SpcfInvalidSyntaxException("'" + nonCollectionTypeString + "' is not a valid type string");
            return nonCollectionTypeString + ", " + CollectionTypeIndicator + StringKeyedMapString;
        }

        /// <summary>
        /// Scans backwards for the last '=' and returns the index just after it, or 0 if none is
        /// found; index 0 itself is never examined. In "..., CollectionType=List" this is the
        /// position of 'L'. In a dynamic base string it is the start of the ModelVersion digits,
        /// since the quoted names come earlier.
        /// </summary>
        private static int LocationOfFirstCharacterAfterLastEquals(String typeString)
        {
            int i = 0;
            for (int j = typeString.Length - 1; j > 0; j--)
            {
                if (typeString[j] == '=')
                {
                    i = j + 1;
                    break;
                }
            }
            return i;
        }

        /// <summary>
        /// Returns everything after the last '='. The suffix is always the final part, so its '='
        /// is the last one even when quoted dynamic names contain '='. Gives null for basic strings
        /// and for static or dynamic strings without a suffix; invalid strings throw through
        /// HasCollectionType.
        /// </summary>
        public static String GetCollectionTypeNameFromTypeString(String typeString)
        {
            if (HasCollectionType(typeString))
            {
                int start = LocationOfFirstCharacterAfterLastEquals(typeString);
                int finish = typeString.Length;
                return typeString.Substring(start, finish - start);
            }
            else
                return null;
        }

        /// <summary>
        /// Removes the collection suffix. Strings without one, basic keywords included, come back
        /// unchanged, and invalid strings throw.
        /// </summary>
        public static String BaseTypeString(String typeString)
        {
            if (HasCollectionType(typeString))
            {
                int start = 0;
                // Backs up over "CollectionType=" (15 characters) and the ", " before it. In "X,
                // CollectionType=Set" the keyword starts at 18, so finish is 18 - 15 - 2 = 1 and
                // the result is "X".
                int finish = LocationOfFirstCharacterAfterLastEquals(typeString) - CollectionTypeIndicator.Length - 2;
                return typeString.Substring(start, finish - start);
            }
            else
                return typeString;
        }

        /// <summary>
        /// Compares the strings with their suffixes removed, so "T, CollectionType=List" and "T"
        /// share a base. The comparison is ordinal, so a difference in case counts. Both arguments
        /// pass through HasCollectionType and throw if invalid.
        /// </summary>
        public static bool AreSameBaseTypeStrings(String firstTypeString, String secondTypeString)
        {
            return String.CompareOrdinal(BaseTypeString(firstTypeString), BaseTypeString(secondTypeString)) == 0;
        }

        /// <summary>
        /// Resolves a static type string to a runtime type. Each value starts just after its key
        /// and ends at the ", " before the next key. TypeName runs to the end of the string, which
        /// is why the collection suffix is removed first.
        /// </summary>
        private static Type GetStaticType(String typeString)
        {
            String baseTypeString = BaseTypeString(typeString);

            int assemblyNameIdentifierIndex = baseTypeString.IndexOf(AssemblyNameIndicator) + AssemblyNameIndicator.Length;
            int modelNamespaceIdentifierIndex = baseTypeString.IndexOf(ModelNamespaceIndicator) + ModelNamespaceIndicator.Length;
            int modelNameIdentifierIndex = baseTypeString.IndexOf(ModelNameIndicator) + ModelNameIndicator.Length;
            int typeNamespaceIdentifierIndex = baseTypeString.IndexOf(TypeNamespaceIndicator) + TypeNamespaceIndicator.Length;
            int typeNameIdentifierIndex = baseTypeString.IndexOf(TypeNameIndicator) + TypeNameIndicator.Length;

            int assemblyNameSeparatorIndex = modelNamespaceIdentifierIndex - ModelNamespaceIndicator.Length - 2;
            int modelNamespaceSeparatorIndex = modelNameIdentifierIndex - ModelNameIndicator.Length - 2;
            int modelNameSeparatorIndex = typeNamespaceIdentifierIndex - TypeNamespaceIndicator.Length - 2;
            int typeNamespaceSeparatorIndex = typeNameIdentifierIndex - TypeNameIndicator.Length - 2;

            String assemblyName = baseTypeString.Substring(assemblyNameIdentifierIndex, assemblyNameSeparatorIndex - assemblyNameIdentifierIndex);
            String modelNamespace = baseTypeString.Substring(modelNamespaceIdentifierIndex, modelNamespaceSeparatorIndex - modelNamespaceIdentifierIndex);
            String modelName = baseTypeString.Substring(modelNameIdentifierIndex, modelNameSeparatorIndex - modelNameIdentifierIndex);
            String typeNamespace = baseTypeString.Substring(typeNamespaceIdentifierIndex, typeNamespaceSeparatorIndex - typeNamespaceIdentifierIndex);
            String typeName = baseTypeString.Substring(typeNameIdentifierIndex);

            String fullModelName;
            if (modelNamespace.Length > 0) fullModelName = modelNamespace + "." + modelName;
            else fullModelName = modelName;

            // Example: an empty AssemblyName with ModelNamespace=Ns, ModelName=Sales,
            // TypeNamespace= and TypeName=Order resolves class "Ns.Sales.Order" in assembly
            // "Ns.Sales".
            if (assemblyName.Length == 0) assemblyName = fullModelName;

            String fullTypeName;
            if (typeNamespace.Length > 0) fullTypeName = typeNamespace + "." + typeName;
            else fullTypeName = typeName;

            // The model name is part of the class name: model namespace, model name, type
            // namespace and type name are joined with dots, and empty namespaces are left out.
            String fullClassName = fullModelName + "." + fullTypeName;

            String portableRepresentation = SpcfClass.PortableRepresentation(fullClassName, assemblyName);
            return SpcfClass.GetType(portableRepresentation);
        }
        
        /// <summary>
        /// The order of tests matters. Basic strings resolve only when includeBasicTypes is true;
        /// otherwise they fail every test and throw. Dynamic strings, with or without a suffix,
        /// return null because no runtime class stands behind them. Static strings resolve to their
        /// element type and ignore any collection suffix; GetCollectionTypeFromTypeString supplies
        /// the container.
        /// </summary>
        public static Type GetTypeFromTypeString(String typeString, bool includeBasicTypes)
        {
            if (IsValidTypeString(typeString, includeBasicTypes, false, false))
                return GetBasicType(typeString);
            if (IsValidTypeString(typeString, false, false, true))
                return null;
            if (IsValidTypeString(typeString, false, true, false))
                return GetStaticType(typeString);
            throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid basic or static type string");
        }
        
        /// <summary>
        /// Maps the collection keyword to an open generic interface definition. Set and OrderedSet
        /// both map to ISpcfDataSet&lt;&gt;. Among valid keywords, only StringMap reaches the final
        /// branch, which gives ISpcfDataMap&lt;,&gt;. Returns null when there is no suffix.
        /// </summary>
        public static Type GetCollectionTypeFromTypeString(String typeString)
        {
            String collectionTypeName = GetCollectionTypeNameFromTypeString(typeString);
            if (collectionTypeName == null)
                return null;
            else if (String.CompareOrdinal(collectionTypeName, ListString) == 0)
                return typeof(ISpcfDataList<>);
            else if (String.CompareOrdinal(collectionTypeName, SetString) == 0)
                return typeof(ISpcfDataSet<>);
            else if (String.CompareOrdinal(collectionTypeName, OrderedSetString) == 0)
                return typeof(ISpcfDataSet<>);
            else if (String.CompareOrdinal(collectionTypeName, TaggedValueSetString) == 0)
                return typeof(ISpcfTaggedValueDataSet<>);
            else if (String.CompareOrdinal(collectionTypeName, TaggedValueListString) == 0)
                return typeof(ISpcfTaggedValueDataList<>);
            else
                return typeof(ISpcfDataMap<,>);
        }
        
        /// <summary>
        /// Basic type keywords as written in type strings. BasicTypesStringPattern is built from
        /// these values, and GetBasicType compares its input against them ordinally.
        /// </summary>
        public const String DataEntityType = "DataEntity";
        public const String BooleanString = "Boolean";
        public const String IntegerString = "Integer";
        public const String LongString = "Long";
        public const String DoubleString = "Double";
        public const String DecimalString = "Decimal";
        public const String ItemizableDecimalString = "ItemizableDecimal";
        public const String StringString = "String";
        public const String DateString = "Date";
        public const String UniqueIdString = "UniqueId";
        public const String MoneyString = "Money";
        public const String LargeTextString = "LargeText";

        /// <summary>
        /// Suffix of the nested class name built by GetPropertyIdTypeFromTypeString.
        /// </summary>
        private const String PropertyIdNestedClassNameSuffix = "PropertyId";

        /// <summary>
        /// Resolves the nested property-id class of a static type; only static strings are
        /// accepted. For TypeName=Order in model Ns.Sales the .NET name is
        /// "Ns.Sales.Order+OrderPropertyId", '+' being the CLR nested-type separator. The Java name
        /// uses '$' and the lowercased package form: "com.ns.sales.Order$OrderPropertyId".
        /// </summary>
        public static Type GetPropertyIdTypeFromTypeString(String typeString, bool isJavaPlatform)
        {
            if (!IsValidTypeString(typeString, false, true, false))
                throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid static type string");

            String assemblyName = GetAssemblyNameFromTypeString(typeString);
            // As in GetStaticType, an empty AssemblyName means the assembly is named after the full model name.
            if (assemblyName.Length == 0) assemblyName = GetFullModelNameFromTypeString(typeString);
            String simpleTypeName = GetSimpleTypeNameFromTypeString(typeString);
            // The simple type name names the nested class, while the full name, already turned
            // into package form for Java, names its outer class.
            String fullClassName = GetPlatformSpecificFullTypeNameFromTypeString(typeString, isJavaPlatform);

            if (isJavaPlatform)
                fullClassName += '$' + simpleTypeName + PropertyIdNestedClassNameSuffix;
            else
                fullClassName += '+' + simpleTypeName + PropertyIdNestedClassNameSuffix;

            String portableRepresentation = SpcfClass.PortableRepresentation(fullClassName, assemblyName);
            return SpcfClass.GetType(portableRepresentation);
        }

        /// <summary>
        /// Returns null for basic and dynamic strings, the AssemblyName value (possibly empty) for
        /// static ones, and throws otherwise. The value ends two characters before
        /// "ModelNamespace=", and any collection suffix lies beyond it, so no stripping is needed.
        /// </summary>
        public static String GetAssemblyNameFromTypeString(String typeString)
        {
            if (IsValidTypeString(typeString, true, false, true))
                return null;
            if (IsValidTypeString(typeString, false, true, false))
            {
                int assemblyNameIdentifierIndex = typeString.IndexOf(AssemblyNameIndicator) + AssemblyNameIndicator.Length;
                int modelNamespaceIdentifierIndex = typeString.IndexOf(ModelNamespaceIndicator) + ModelNamespaceIndicator.Length;

                int assemblyNameSeparatorIndex = modelNamespaceIdentifierIndex - ModelNamespaceIndicator.Length - 2;

                return typeString.Substring(assemblyNameIdentifierIndex, assemblyNameSeparatorIndex - assemblyNameIdentifierIndex);
            }
            throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
        }

        /// <summary>
        /// Static strings give the bare ModelName value without its namespace, dynamic strings give
        /// the quoted model name, and basic keywords give null.
        /// </summary>
        public static String GetSimpleModelNameFromTypeString(String typeString)
        {
            if (IsValidTypeString(typeString, true, false, false))
                return null;
            if (IsValidTypeString(typeString, false, false, true))
                return GetModelNameFromTypeString(typeString);
            if (IsValidTypeString(typeString, false, true, false))
            {
                int modelNameIdentifierIndex = typeString.IndexOf(ModelNameIndicator) + ModelNameIndicator.Length;
                int typeNamespaceIdentifierIndex = typeString.IndexOf(TypeNamespaceIndicator) + TypeNamespaceIndicator.Length;
                int modelNameSeparatorIndex = typeNamespaceIdentifierIndex - TypeNamespaceIndicator.Length - 2;
                return typeString.Substring(modelNameIdentifierIndex, modelNameSeparatorIndex - modelNameIdentifierIndex);
            }
            throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
        }

        /// <summary>
        /// Static strings give the namespace-qualified model name, such as "Ns.Sales", or just
        /// "Sales" when there is no namespace. Dynamic strings give the keyed form with version,
        /// e.g. ModelName="Billing", ModelVersion=2. GetModelNameFromTypeString calls back into
        /// this method for static strings; for each form the calls stop after one hop.
        /// </summary>
        public static String GetFullModelNameFromTypeString(String typeString)
        {
            if (IsValidTypeString(typeString, true, false, false))
                return null;
            if (IsValidTypeString(typeString, false, false, true))
                return CreateVersionedDynamicModelName(GetModelNameFromTypeString(typeString), GetModelVersionFromTypeString(typeString));
            if (IsValidTypeString(typeString, false, true, false))
            {
                int modelNamespaceIdentifierIndex = typeString.IndexOf(ModelNamespaceIndicator) + ModelNamespaceIndicator.Length;
                int modelNameIdentifierIndex = typeString.IndexOf(ModelNameIndicator) + ModelNameIndicator.Length;
                int modelNamespaceSeparatorIndex = modelNameIdentifierIndex - ModelNameIndicator.Length - 2;

                String modelNamespace = typeString.Substring(modelNamespaceIdentifierIndex, modelNamespaceSeparatorIndex - modelNamespaceIdentifierIndex);
                if (modelNamespace.Length == 0) return GetSimpleModelNameFromTypeString(typeString);
                return modelNamespace + "." + GetSimpleModelNameFromTypeString(typeString);
            }
            throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
        }
        
        /// <summary>
        /// Returns the text inside the segment-th pair of double quotes, counting from 1. For
        /// Name="Invoice Line", ModelName="Billing", ModelVersion=2, segment 1 is "Invoice Line"
        /// and segment 2 is "Billing". With no such pair, start and end both stay 0 and the result
        /// is empty. Names cannot hold quotes, so each pair encloses exactly one name.
        /// </summary>
        private static String GetDoubleQuotedSegment(String typeString, int segment)
        {
            bool inQuotes = false;
            int quoteCount = 0;
            int segmentStart = 0;
            int segmentEnd = 0;
            for (int i = 0; i < typeString.Length; i++)
            {
                if (typeString[i] == '"')
                {
                    if (!inQuotes)
                    {
                        inQuotes = true;
                        quoteCount++;
                        if (quoteCount == segment)
                        {
                            segmentStart = i + 1;
                        }
                    }
                    else
                    {
                        inQuotes = false;
                        if (quoteCount == segment)
                        {
                            segmentEnd = i;
                            break;
                        }
                    }
                }
            }
            return typeString.Substring(segmentStart, segmentEnd - segmentStart);
        }
        
        /// <summary>
        /// Static strings give the full namespace-qualified model name, dynamic strings give the
        /// unversioned quoted name from the base string, and basic keywords give null.
        /// </summary>
        public static String GetModelNameFromTypeString(String typeString)
        {
            if (IsValidTypeString(typeString, true, false, false))
                return null;
            if (IsValidTypeString(typeString, false, true, false))
                return GetFullModelNameFromTypeString(typeString);
            if (IsValidTypeString(typeString, false, false, true))
                return GetDoubleQuotedSegment(BaseTypeString(typeString), 2);
            throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
        }

        /// <summary>
        /// Basic and static strings report version 0. Dynamic strings parse the digits after the
        /// last '=' of the base string, which is the ModelVersion value once the suffix is gone.
        /// Convert.ToInt32 throws OverflowException for a digit run above Int32.MaxValue.
        /// </summary>
        public static int GetModelVersionFromTypeString(String typeString)
        {
            if (IsValidTypeString(typeString, true, true, false))
                return 0;
            if (IsValidTypeString(typeString, false, false, true))
            {
                String baseTypeString = BaseTypeString(typeString);
                int start = LocationOfFirstCharacterAfterLastEquals(baseTypeString);
                int finish = baseTypeString.Length;
                String versionIdentifier = baseTypeString.Substring(start, finish - start);
                return Convert.ToInt32(versionIdentifier);
            }
            throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
        }

        /// <summary>
        /// A basic keyword is its own simple name. Dynamic strings give the first quoted segment,
        /// and static strings give everything after "TypeName=" in the base string.
        /// </summary>
        public static String GetSimpleTypeNameFromTypeString(String typeString)
        {
            if (IsValidTypeString(typeString, true, false, false))
                return typeString;
            if (IsValidTypeString(typeString, false, false, true))
                return GetDoubleQuotedSegment(BaseTypeString(typeString), 1);
            if (IsValidTypeString(typeString, false, true, false))
            {
                String baseTypeString = BaseTypeString(typeString);
                int typeNameIdentifierIndex = baseTypeString.IndexOf(TypeNameIndicator) + TypeNameIndicator.Length;
                return baseTypeString.Substring(typeNameIdentifierIndex, baseTypeString.Length - typeNameIdentifierIndex);
            }
            throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
        }

        /// <summary>
        /// Basic keywords come back as they are. Static strings give the namespaces and names
        /// joined by dots, as in GetStaticType. Dynamic strings give the whole base string, e.g.
        /// Name="Invoice Line", ModelName="Billing", ModelVersion=2.
        /// </summary>
        public static String GetFullTypeNameFromTypeString(String typeString)
        {
            if (IsValidTypeString(typeString, true, false, false))
                return typeString;
            if (IsValidTypeString(typeString, false, false, true))
                return BaseTypeString(typeString);
            if (IsValidTypeString(typeString, false, true, false))
            {
                String baseTypeString = BaseTypeString(typeString);

                int modelNamespaceIdentifierIndex = baseTypeString.IndexOf(ModelNamespaceIndicator) + ModelNamespaceIndicator.Length;
                int modelNameIdentifierIndex = baseTypeString.IndexOf(ModelNameIndicator) + ModelNameIndicator.Length;
                int typeNamespaceIdentifierIndex = baseTypeString.IndexOf(TypeNamespaceIndicator) + TypeNamespaceIndicator.Length;
                int typeNameIdentifierIndex = baseTypeString.IndexOf(TypeNameIndicator) + TypeNameIndicator.Length;

                int modelNamespaceSeparatorIndex = modelNameIdentifierIndex - ModelNameIndicator.Length - 2;
                int modelNameSeparatorIndex = typeNamespaceIdentifierIndex - TypeNamespaceIndicator.Length - 2;
                int typeNamespaceSeparatorIndex = typeNameIdentifierIndex - TypeNameIndicator.Length - 2;

                String modelNamespace = baseTypeString.Substring(modelNamespaceIdentifierIndex, modelNamespaceSeparatorIndex - modelNamespaceIdentifierIndex);
                String modelName = baseTypeString.Substring(modelNameIdentifierIndex, modelNameSeparatorIndex - modelNameIdentifierIndex);
                String typeNamespace = baseTypeString.Substring(typeNamespaceIdentifierIndex, typeNamespaceSeparatorIndex - typeNamespaceIdentifierIndex);
                String typeName = baseTypeString.Substring(typeNameIdentifierIndex);

                String fullModelName;
                if (modelNamespace.Length > 0) fullModelName = modelNamespace + "." + modelName;
                else fullModelName = modelName;

                String fullTypeName;
                if (typeNamespace.Length > 0) fullTypeName = typeNamespace + "." + typeName;
                else fullTypeName = typeName;

                return fullModelName + "." + fullTypeName;
            }
            throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
        }

        /// <summary>
        /// Changes only static strings on the Java side. "com." is added in front, then the text is
        /// scanned from the end: the first dot found is left alone, and the character after every
        /// earlier dot is lowercased. So package segments start lowercase while the class name
        /// keeps its case: "Ns.Sales.Order" becomes "com.ns.sales.Order". Only one character per
        /// segment changes, so "Data.ModelX.Order" becomes "com.data.modelX.Order".
        /// </summary>
        public static String GetPlatformSpecificFullTypeNameFromTypeString(String typeString, bool isJavaPlatform)
        {
            String result = GetFullTypeNameFromTypeString(typeString);
            if (IsValidTypeString(typeString, false, true, false))
            {
                if (isJavaPlatform)
                {
                    result = "com." + result;
                    // Set at the rightmost dot and never reset, so once true it means a dot has
                    // already been passed further right.
                    bool lastCharWasDot = false;
                    SpcfStringBuilder workingCopy = SpcfStringBuilder.CreateInstance(result);
                    for (int i = result.Length - 1; i >= 0; i--)
                    {
                        String character = "" + workingCopy.CharAt(i);
                        if (String.CompareOrdinal(character, ".") == 0)
                        {
                            if (lastCharWasDot)
                            {
                                int nextIndex = i + 1;
                                String nextCharacter = "" + workingCopy.CharAt(nextIndex);
                                // Receives the range of the single character after the dot
                                // together with that character's lowercase form.
                                workingCopy.Replace(nextIndex, nextIndex + 1, SpcfStringUtil.ToLowerCase(nextCharacter));
                            }
                            else
                                lastCharWasDot = true;
                        }
                    }
                    result = workingCopy.ToString();
                }
            }
            return result;
        }
        
        /// <summary>
        /// Removes the model version. Basic and static strings have none and go to
        /// GetFullTypeNameFromTypeString. Dynamic strings are rebuilt as Name="T", ModelName="M",
        /// which also drops any collection suffix.
        /// </summary>
        public static String GetUnversionedFullTypeNameFromTypeString(String typeString)
        {
            if (IsValidTypeString(typeString, true, true, false))
                return GetFullTypeNameFromTypeString(typeString);
            if (IsValidTypeString(typeString, false, false, true))
                return CreateUnversionedFullDynamicTypeName(GetSimpleTypeNameFromTypeString(typeString), GetSimpleModelNameFromTypeString(typeString));
            throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
        }

        /// <summary>
        /// True only for the quoted dynamic form and false for basic and static strings. Anything
        /// else, null included, raises SpcfInvalidSyntaxException.
        /// </summary>
        public static bool IsDynamicTypeString(String typeString)
        {
            if (IsValidTypeString(typeString, true, true, false))
                return false;
            if (IsValidTypeString(typeString, false, false, true))
                return true;
            throw new SpcfInvalidSyntaxException("'" + typeString + "' is not a valid type string");
        }

        /// <summary>
        /// Puts the name in quotes after its key, so "Invoice Line" becomes Name="Invoice Line". A
        /// quote inside the name is rejected because it would end the quoted part early and throw
        /// off GetDoubleQuotedSegment.
        /// </summary>
        internal static String CreateDynamicTypeNameWithIndicator(String typeName)
        {
            SpcfParamValidator.CheckIsNotNullOrBlankString(typeName, "typeName", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (typeName.Contains("\"")) throw new SpcfInvalidSyntaxException("'" + typeName + "' is not a valid dynamic-type name");
            return DynamicTypeNameIndicator + "\"" + typeName + "\"";
        }

        /// <summary>
        /// Same quoting for model names, using the ModelName key that static strings also use; the
        /// quotes are what mark the dynamic form.
        /// </summary>
        internal static String CreateModelNameWithIndicator(String modelName)
        {
            SpcfParamValidator.CheckIsNotNullOrBlankString(modelName, "modelName", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            if (modelName.Contains("\"")) throw new SpcfInvalidSyntaxException("'" + modelName + "' is not a valid model name");
            return ModelNameIndicator + "\"" + modelName + "\"";
        }
        
        /// <summary>
        /// Rejects negative versions through SpcfParamValidator, in line with the digits-only
        /// ModelVersion in DynamicTypesPattern.
        /// </summary>
        internal static String CreateDynamicModelVersionWithIndicator(int modelVersion)
        {
            SpcfParamValidator.CheckIsNonNegative(modelVersion, "modelVersion", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            return ModelVersionIndicator + modelVersion;
        }
        
        /// <summary>
        /// Minor versions follow the same non-negative rule.
        /// </summary>
        internal static String CreateMinorVersionWithIndicator(int minorVersion)
        {
            SpcfParamValidator.CheckIsNonNegative(minorVersion, "minorVersion", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            return MinorVersionIndicator + minorVersion;
        }
        
        /// <summary>
        /// Type and model names without a version, e.g. Name="Invoice Line", ModelName="Billing".
        /// This form does not match DynamicTypesPattern, which requires a version.
        /// </summary>
        internal static String CreateUnversionedFullDynamicTypeName(String typeName, String modelName)
        {
            return CreateDynamicTypeNameWithIndicator(typeName) + ", " + CreateModelNameWithIndicator(modelName);
        }
        
        /// <summary>
        /// Model name with version, e.g. ModelName="Billing", ModelVersion=2;
        /// GetFullModelNameFromTypeString returns this form for dynamic strings.
        /// </summary>
        internal static String CreateVersionedDynamicModelName(String modelName, int modelVersion)
        {
            return CreateModelNameWithIndicator(modelName) + ", " + CreateDynamicModelVersionWithIndicator(modelVersion);
        }

        /// <summary>
        /// Appends ", MinorVersion=N" to the full dynamic type name. DynamicTypesPattern has no
        /// place for that part, so IsValidTypeString does not accept the result as a dynamic type
        /// string.
        /// </summary>
        internal static String CreateMinorVersionedFullDynamicTypeName(String typeName, String modelName, int modelVersion, int minorVersion)
        {
            return CreateFullDynamicTypeName(typeName, modelName, modelVersion) + ", " + CreateMinorVersionWithIndicator(minorVersion);
        }

        /// <summary>
        /// Builds the standard dynamic type string: ("Invoice Line", "Billing", 2) gives
        /// Name="Invoice Line", ModelName="Billing", ModelVersion=2. That matches
        /// DynamicTypesPattern, and the collection-type builders can add a suffix to it.
        /// </summary>
        public static String CreateFullDynamicTypeName(String typeName, String modelName, int modelVersion)
        {
            return CreateDynamicTypeNameWithIndicator(typeName) + ", "
                + CreateModelNameWithIndicator(modelName) + ", "
                + CreateDynamicModelVersionWithIndicator(modelVersion);
        }
    }
}
