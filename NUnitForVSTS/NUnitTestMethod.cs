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
            // ExpectedExceptionName and ExpectedMessage properties by name. An attribute that
            // names the exception only as a string has no type, so the name is kept.
            Attribute expectedException = GetExpectedExceptionAttribute(methodInfo);
            if (expectedException != null)
            {
                Type expectedType = GetExpectedExceptionType(expectedException);
                this.expectedException = expectedType != null ? expectedType.AssemblyQualifiedName
                    : (string)Reflect.GetPropertyValue(expectedException, "ExpectedExceptionName");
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

        public NUnitTestMethod(NUnit.Core.NUnitTestMethod method)
        {
            name = method.Method.Name;
            className = method.FixtureType.AssemblyQualifiedName;
            NUnitFramework.ApplyExpectedExceptionAttribute(method.Method, method);
            // NUnit 2.6 keeps the expected exception in the method's attribute, not in the test.
            // Prefers the resolved type's assembly-qualified name. Otherwise the exception name is
            // kept as the string it was given.
            Attribute attribute = GetExpectedExceptionAttribute(method.Method);
            if (attribute == null)
                return;
            Type expectedType = GetExpectedExceptionType(attribute);
            if (expectedType != null)
                expectedException = expectedType.AssemblyQualifiedName;
            else
                expectedException = (string)Reflect.GetPropertyValue(attribute, "ExpectedExceptionName");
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
