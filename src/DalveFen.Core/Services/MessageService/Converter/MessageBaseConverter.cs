/*
 * Lets Json.NET read a MessageBase only when its JSON object has a typeId that parses as a
 * MessageType, and returns null otherwise. CanWrite is false, so writing falls back to the default
 * serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalveFen.Core.Services.MessageService.Dtos;
using System;
using System.Linq;

namespace DalveFen.Core.Services.MessageService.Converter
{
    public class MessageBaseConverter : JsonConverter
    {
        private readonly Type[] _types;

        public MessageBaseConverter()
        {
            _types = new[]
            {
                typeof(MessageBase),
            };
        }

        public override bool CanWrite { get => false; }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = serializer.Deserialize<JObject>(reader);
            if (jsonObject == null)
                return null;

            // Parsing ignores case and also accepts numeric strings, so "startalert" and "3" both
            // pass. A missing typeId becomes null here, and the whole result is then null.
            if (!Enum.TryParse(jsonObject["typeId"]?.ToString(), true, out MessageType messageType))
                return null;

            return jsonObject.ToObject(objectType);
        }

        public override bool CanConvert(Type objectType)
        {
            // Only the exact type matches, so subclasses such as StartAlert are not routed through
            // this converter.
            return _types.Any(t => t == objectType);
        }
    }
}
