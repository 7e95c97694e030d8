// Stand-in for the maker's UsefullStuff library (not served by any registry).
using Newtonsoft.Json;

namespace UsefullStuff.Common.Methods
{
    public static class Converter<TTo, TFrom>
    {
        // Fills `to` with what `from` holds, member by member (a list gets the converted items).
        public static TTo Convert(TTo to, TFrom from)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(from), to);
            return to;
        }
    }
}
