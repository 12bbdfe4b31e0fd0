/*
 * Describes one DataColumn as a property of a row held as an object array, so a binding component
 * can read cells by column name, caption and type. The base descriptor is built from
 * SimplePropertyDescriptor's single property, which supplies the ComponentType.
 */
namespace CONTEST.Utilities
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using CONTEST.Model;

    public class DTProxyPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Created once for all instances. Index 0 is Value, the only property that type declares.
        /// </summary>
        private static PropertyDescriptor _propertyDescriptor
            = TypeDescriptor.GetProperties(typeof(SimplePropertyDescriptor))[0];
        private DataColumn _column;

        public DTProxyPropertyDescriptor(DataColumn col)
            : base(_propertyDescriptor)
        {
            _column = col;
        }
             
        /// <summary>
        /// Indexes the array by the column's Ordinal, so the array must follow the table's column
        /// order. A null component gives null.
        /// </summary>
        public override object GetValue(object component)
        {
            if (component != null)
            {
                return ((object[])component)[_column.Ordinal];
            }

            return null;
        }
        public override void SetValue(object component, object value)
        {
            ((object[])component)[_column.Ordinal] = value;
        }

        public override bool CanResetValue(object component) { return false; }

        public override Type ComponentType
        {
            get { return _propertyDescriptor.ComponentType; }
        }

        public override string Name
        {
            get { return _column.ColumnName; }
        }

        public override string DisplayName
        {
            get
            {
                return _column.Caption;
            }
        }

        public override bool SupportsChangeEvents
        {
            get
            {
                return true;
            }
        }

        public override bool IsReadOnly { get { return true; } }

        public override Type PropertyType
        {
            get { return _column.DataType; }
        }

        public override void ResetValue(object component) {}
        public override bool ShouldSerializeValue(object component) { return false; }
    }
}
