// Stand-in for Newtonsoft.JsonNew (a renamed copy of Newtonsoft.Json): thin types handing on to Newtonsoft.Json.
namespace Newtonsoft.JsonNew
{
    public class JsonSerializerSettings : Newtonsoft.Json.JsonSerializerSettings
    {
        public new Serialization.IContractResolver ContractResolver
        {
            get { return base.ContractResolver as Serialization.IContractResolver; }
            set { base.ContractResolver = value; }
        }
    }
}

namespace Newtonsoft.JsonNew.Serialization
{
    public interface IContractResolver : Newtonsoft.Json.Serialization.IContractResolver
    {
    }

    public class CamelCasePropertyNamesContractResolver : Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver, IContractResolver
    {
    }
}
