namespace CONTEST.Utilities
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using CONTEST.Model;

    public class DTProxyPropertyDescriptor : PropertyDescriptor
    {
        private static PropertyDescriptor _propertyDescriptor
            = TypeDescriptor.GetProperties(typeof(SimplePropertyDescriptor))[0];
        private DataColumn _c;

        public DTProxyPropertyDescriptor(DataColumn col)
            : base(_propertyDescriptor)
        {
            _c = col;
        }
             
        public override object GetValue(object component)
        {
            if (component != null)
            {
                return ((object[])component)[_c.Ordinal];
            }

            return null;
        }
        public override void SetValue(object component, object value)
        {
            ((object[])component)[_c.Ordinal] = value;
        }

        public override bool CanResetValue(object component) { return false; }

        public override Type ComponentType
        {
            get { return _propertyDescriptor.ComponentType; }
        }

        public override string Name
        {
            get { return _c.ColumnName; }
        }

        public override string DisplayName
        {
            get
            {
                return _c.Caption;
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
            get { return _c.DataType; }
        }

        public override void ResetValue(object component) {}
        public override bool ShouldSerializeValue(object component) { return false; }
    }
}
