/*
 * Groups the enumerations used for Entities as types nested in a sealed class whose only
 * constructor is private, so code outside the class cannot create instances of it.
 */
using System;
using Intuit.Jalrato.Foundations.Portability.Collections;
namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
	/**
	 * <p> Container for enumerated types that apply to Entities. </p>
	 */
	public sealed class SpcfEntityEnumerations {
		private SpcfEntityEnumerations() {
		}

		public enum SpcfDynamicValuesLoadMode {
			Eager, Lazy }
		public enum SpcfPropertyAccess {
			Read, Change }
		public enum SpcfPropertyKind {
			Standard, Extension, CustomField, DynamicSpecialization }
		public enum SpcfPropertyProcessing {
			Continue, Commit, Abandon }
		/// <summary>
		/// AfterLoad is the mode that SpcfEntityInfo passes when its IsPropertySet overloads or its
		/// PropertiesSet getter are given no tracking mode.
		/// </summary>
		public enum SpcfPropertySetTrackingMode {
			DuringLoad, AfterLoad, All }
	}
}
