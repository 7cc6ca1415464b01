/*
 * Maps protocol token types to one-byte ids and back, so a token's type can be sent as an id and a
 * fresh instance created from that id. Ids are handed out in registration order, up to 254 types.
 * UnregisterAll empties both tables. An unregistered type or id throws from the dictionary lookup.
 */
using System;
using System.Collections.Generic;

namespace UdpKit.Token
{
    public static class TokenFactory
    {
        static Dictionary<byte, Type> _id2token = new Dictionary<byte, Type>();
        static Dictionary<Type, byte> _token2id = new Dictionary<Type, byte>();

        public static byte GetTokenId(IProtocolToken obj)
        {
            return _token2id[obj.GetType()];
        }

        public static IProtocolToken NewToken (byte id)
        {
            return (IProtocolToken) Activator.CreateInstance(_id2token[id]);
        }

        public static void UnregisterAll ()
        {
            _token2id.Clear();
            _id2token.Clear();
            _token2id = new Dictionary<Type, byte>();
            _id2token = new Dictionary<byte, Type>();
        }

        public static void RegisterTokenClass<T>() where T: class, IProtocolToken, new()
        {
            RegisterTokenClass(typeof(T));
        }

        static void RegisterTokenClass(Type type)
        {
            if (_token2id.Count == 254)
            {
                throw new ArgumentException("Can only register 254 different token types");
            }

            // The id is the current count plus one, so the third new type gets 3 and id 0 is never
            // used. Re-registering a known type changes nothing and keeps its first id.
            var id = (byte) ((_token2id.Count + 1));

            if (!_token2id.ContainsKey(type))
            {
                _token2id.Add(type, id);
                _id2token.Add(id, type);
                UdpLog.Debug("Registered token class {0} as id {1}", type, id);
            }
        }
    }
}
