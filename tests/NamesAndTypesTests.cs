/*
 * Exercises the static helpers on SpcfEntityNamesAndTypes that build, check, resolve and format
 * entity type strings. It also checks that malformed strings, or strings used where they are not
 * allowed, raise SpcfInvalidSyntaxException.
 */
using System;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using Xunit;

namespace Acme.Shop
{
    public class NamesAndTypesTests
    {
        [Fact]
        public void TypeStringsAreBuiltCheckedAndResolved()
        {
            string dynamicName = SpcfEntityNamesAndTypes.CreateFullDynamicTypeName("Gadget", "M", 2);
            Assert.Equal("Name=\"Gadget\", ModelName=\"M\", ModelVersion=2", dynamicName);
            // The same built string passes with one combination of the three flags and fails with
            // another, so callers must pick the flags for the kind of string they expect.
            Assert.True(SpcfEntityNamesAndTypes.IsValidTypeString(dynamicName, false, false, true));
            Assert.False(SpcfEntityNamesAndTypes.IsValidTypeString(dynamicName, true, true, false));
            Assert.True(SpcfEntityNamesAndTypes.IsValidTypeString(SpcfEntityNamesAndTypes.EntityTypeString, false, true, false));
            // A primitive name such as "Integer" resolves to a CLR type only when the second
            // argument is true; the second test shows false throws.
            Assert.Equal(typeof(int), SpcfEntityNamesAndTypes.GetTypeFromTypeString("Integer", true));
            Assert.Equal(typeof(SpcfEntity), SpcfEntityNamesAndTypes.GetTypeFromTypeString(SpcfEntityNamesAndTypes.EntityTypeString, false));
            // A leading underscore marks an extension property, and the remaining underscores
            // become dots in the printed name.
            Assert.Equal("Extension Property 'Inv.Tax.Rate'", SpcfEntityNamesAndTypes.PrettyPrint("_Inv_Tax_Rate"));
            Assert.Equal("Shop", SpcfEntityNamesAndTypes.GetModelNameFromTypeString("AssemblyName=Shop, ModelNamespace=, ModelName=Shop, TypeNamespace=, TypeName=Widget"));
        }

        [Fact]
        public void MalformedOrMisplacedTypeStringsAreRefused()
        {
            // An empty TypeName value counts as bad syntax rather than yielding null.
            Assert.Throws<SpcfInvalidSyntaxException>(() => SpcfEntityNamesAndTypes.GetTypeFromTypeString("AssemblyName=x, TypeName=", true));
            Assert.Throws<SpcfInvalidSyntaxException>(() => SpcfEntityNamesAndTypes.GetTypeFromTypeString("Integer", false));
        }
    }
}
