// Stand-in for Newtonsoft.JsonNew (a renamed copy of Newtonsoft.Json): thin types handing on to Newtonsoft.Json.
namespace Newtonsoft.JsonNew
{
    public class JsonSerializerSettings : Newtonsoft.Json.JsonSerializerSettings { }
}

namespace Newtonsoft.JsonNew.Serialization
{
    public class CamelCasePropertyNamesContractResolver : Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver { }
}
