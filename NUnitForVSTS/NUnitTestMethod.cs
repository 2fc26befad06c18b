namespace NUnitForVSTS
{
    using System;

    using Microsoft.VisualStudio.TestTools.Common;

    using NUnit.Core;
    using System.Reflection;

    /// <summary>NUnit test method element</summary>
    [Serializable]
    class NUnitTestMethod : ICloneable
    {
        #region Constructors (4)
        private NUnitTestMethod()
        {
        }

        /// <summary>Copy ctor</summary>
        private NUnitTestMethod(NUnitTestMethod copy)
        {
            Check.NotNull(copy, "copy");

            // The copy must cover every persisted field. A new field needs a line here or Clone
            // will drop it.
            name = copy.name;
            className = copy.className;
            expectedException = copy.expectedException;
            expectedExceptionMessage = copy.expectedExceptionMessage;
        }

        public NUnitTestMethod(MethodInfo methodInfo)
        {
            name = methodInfo.Name;
            className = Assembly.CreateQualifiedName(methodInfo.DeclaringType.Assembly.FullName,
                methodInfo.DeclaringType.FullName);
            // The attribute is read through reflection, using its ExpectedException,
            // ExpectedExceptionName and ExpectedMessage properties by name.
            Attribute expectedException = GetExpectedExceptionAttribute(methodInfo);
            if (expectedException != null)
            {
                this.expectedException = GetExpectedExceptionName(expectedException);
                this.expectedExceptionMessage = GetExpectedMessage(expectedException);
            }
        }
        
        /// <summary>
        /// Looks up the property by name, so the attribute type must declare one called
        /// ExpectedMessage.
        /// </summary>
        private string GetExpectedMessage(Attribute expectedExceptionAttribute)
        {
            Type type = expectedExceptionAttribute.GetType();
            PropertyInfo property = type.GetProperty("ExpectedMessage");
            return (string)property.GetValue(expectedExceptionAttribute, null);
        }

        private Type GetExpectedExceptionType(Attribute expectedExceptionAttribute)
        {
            Type type = expectedExceptionAttribute.GetType();
            PropertyInfo property = type.GetProperty("ExpectedException");
            return (Type)property.GetValue(expectedExceptionAttribute, null);
        }

        /// <summary>
        /// Prefers the resolved type's assembly-qualified name. An attribute that names the
        /// exception only as a string has no type, so the name is kept as it was given.
        /// </summary>
        private string GetExpectedExceptionName(Attribute expectedExceptionAttribute)
        {
            Type expectedType = GetExpectedExceptionType(expectedExceptionAttribute);
            if (expectedType != null)
                return expectedType.AssemblyQualifiedName;
            return (string)Reflect.GetPropertyValue(expectedExceptionAttribute, "ExpectedExceptionName");
        }

        public NUnitTestMethod(NUnit.Core.NUnitTestMethod method)
        {
            name = method.Method.Name;
            className = method.FixtureType.AssemblyQualifiedName;
            NUnitFramework.ApplyExpectedExceptionAttribute(method.Method, method);
            // NUnit 2.6 keeps the expected exception in the method's attribute, not in the test.
            Attribute attribute = GetExpectedExceptionAttribute(method.Method);
            if (attribute == null)
                return;
            expectedException = GetExpectedExceptionName(attribute);
            // Only the persisted field holds the message. No property exposes it.
            expectedExceptionMessage = GetExpectedMessage(attribute);
        }

        private Attribute GetExpectedExceptionAttribute(MethodInfo methodInfo)
        {
            return Common.GetAttribute(methodInfo, "NUnit.Framework.ExpectedExceptionAttribute");            
        }
        
        #endregion

        #region Properties (3)
        /// <summary>Test method name</summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>Fully qualified name of the test fixture type</summary>
        public string ClassName
        {
            get { return className; }
        }

        public string ExpectedException
        {
            get { return expectedException; }
            set { expectedException = value; }
        }
        #endregion

        #region Methods (1)
        /// <summary>Clones this instance</summary>
        public Object Clone()
        {
            // A field-by-field copy is enough because every field is an immutable string.
            return new NUnitTestMethod(this);
        }
        
        #endregion

        #region Fields (4)
        /// <summary>Test method name</summary>
        [PersistenceElementName("name")]
        private string name;

        /// <summary>Fully qualified name of the test fixture type</summary>
        [PersistenceElementName("className")]
        private string className;

        /// <summary>Fully qualified name of the expected exception type</summary>
        [PersistenceElementName("expectedException")]
        private string expectedException;

        [PersistenceElementName("expectedExceptionMessage")]
        private string expectedExceptionMessage;
        #endregion
    }
}
