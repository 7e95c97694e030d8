/*
 * Default interface methods give any implementing type access to its own public properties, either
 * by name or by position. GetEnumerator yields the runtime type's PropertyInfo objects and
 * ListProperties turns them into names. GetKeys numbers those names so the index-based methods can
 * resolve a position back to a property. Values are read with ToString and written through
 * Convert.ChangeType. Errors are returned, not thrown: as "No Such Property! " text, or as null
 * from GetPropType.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AUpload.Global
{
    public interface BaseReflection
    {
        public IEnumerator GetEnumerator()
        {
            // Uses the runtime type, so the implementing class's public properties are listed,
            // including inherited ones.
            var prop = this.GetType().GetProperties();
            return prop.GetEnumerator();
        }
        public List<string> ListProperties()
        {
            List<string> ret = new List<string>();
            foreach(var t in this)
            {
                string signature = t.ToString();
                // PropertyInfo.ToString gives the type, then the name, e.g. "System.String
                // Barcode"; the text after the last space is "Barcode".
                ret.Add(signature.Substring(signature.LastIndexOf(' ') + 1));
            }
            return ret;
        }
        public string ValueOfProperty(string PropName)
        {
            string ret = null;
            try
            {
                var prop = this.GetType().GetProperty(PropName);
                // An unknown name makes GetProperty return null, so GetValue throws and the catch
                // returns the error text; a property holding null yields null.
                ret = prop.GetValue(this)?.ToString();
            }
            catch (Exception ex)
            {
                ret = "No Such Property! " + ex.Message;
            }
            return ret;
        }
        public string SetValueOfProperty(string PropName, string Val)
        {
            string ret = null;
            try
            {
                var prop = this.GetType().GetProperty(PropName);
                Type preCSType = prop.PropertyType;
                // Nullable properties convert to their underlying type, e.g. "5" for a
                // Nullable<uint> becomes uint 5; ChangeType parses with the current culture.
                Type propType = Nullable.GetUnderlyingType(preCSType) ?? preCSType;
                prop.SetValue(this, Convert.ChangeType(Val, propType));
                ret = prop.GetValue(this)?.ToString();
            }
            catch(Exception ex)
            {
                ret = "No Such Property! " + ex.Message;
            }
            return ret;
        }
        public Type GetPropType(string PropName)
        {
            Type ret = null;
            try
            {
                var prop = this.GetType().GetProperty(PropName);
                ret = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            }
            catch (Exception)
            {
                
            }
            return ret;
        }
        public Dictionary<int, string> GetKeys()
        {
            Dictionary<int, string> ret = new Dictionary<int, string>();
            List<string> values = ListProperties();
            // Indices follow the order GetProperties returns, which .NET does not specify, so
            // index 0 is whichever property reflection lists first.
            for(int i=0; i<values.Count; i++)
            {
                ret.Add(i, values[i]);
            }
            return ret;
        }
        public int CountProps()
        {
            List<string> values = ListProperties();
            return values.Count;
        }
        public string GetValueOfPropertyByIndex(int index)
        {
            Dictionary<int, string> values = GetKeys();
            string ret = null;
            try
            {
                // An index missing from the map throws KeyNotFoundException inside the try and
                // comes back as the error text.
                var prop = this.GetType().GetProperty(values[index]);
                ret = prop.GetValue(this)?.ToString();
            }
            catch (Exception ex)
            {
                ret = "No Such Property! " + ex.Message;
            }
            return ret;
        }
        public string SetValueOfPropertyByIndex(int index, string Val)
        {
            Dictionary<int, string> values = GetKeys();
            string ret = null;
            try
            {
                var prop = this.GetType().GetProperty(values[index]);
                Type preCSType = prop.PropertyType;
                Type propType = Nullable.GetUnderlyingType(preCSType) ?? preCSType;
                prop.SetValue(this, Convert.ChangeType(Val, propType));
                ret = prop.GetValue(this)?.ToString();
            }
            catch (Exception ex)
            {
                ret = "No Such Property! " + ex.Message;
            }
            return ret;
        }
    }
}
