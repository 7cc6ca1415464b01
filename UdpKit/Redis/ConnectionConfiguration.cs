/*
 * Holds a database index, a sequence of DNS endpoints and a password as an F#-style record. The
 * constructor sets each value once, and getter-only properties read them back. Equality and
 * hashing use the same three fields. The endpoint sequence goes through F#'s generic equality and
 * hashing helpers, and the password is compared with ordinal string equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Microsoft.FSharp.Core;

namespace UdpKit.Redis
{
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ConnectionConfiguration : IEquatable<ConnectionConfiguration>, IStructuralEquatable
    {
        
        internal int databaseIndex;
        
        /// <summary>
        /// The constructor stores the sequence reference it is given. Equality and hashing read
        /// whatever that sequence holds at the time they are called.
        /// </summary>
        internal IEnumerable<DnsEndPoint> endPointList;
        
        internal string passwordText;
        
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int Database
        {
            get
            {
                return this.databaseIndex;
            }
        }
        
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public IEnumerable<DnsEndPoint> EndPoints
        {
            get
            {
                return this.endPointList;
            }
        }
        
        public string Password
        {
            get
            {
                return this.passwordText;
            }
        }
        
        /// <summary>
        /// Accepts any values, including a null endpoint sequence or a null password. A null
        /// password hashes as 0 and compares equal to another null password.
        /// </summary>
        public ConnectionConfiguration(int database, IEnumerable<DnsEndPoint> endPoints, string password)
        {
            this.databaseIndex = database;
            this.endPointList = endPoints;
            this.passwordText = password;
        }
        
        public override string ToString()
        {
            // Formats with F# "%+A" structured printing; the password has no field mapping, so it
            // is left out.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ConnectionConfiguration,string>>(new PrintfFormat<FSharpFunc<ConnectionConfiguration,string>,Unit,string,string,ConnectionConfiguration>("%+A")).Invoke(this);
        }
        
        /// <summary>
        /// The comparer reaches only the endpoint hash, so the password and the database index add
        /// the same amounts under any comparer. Trace with a null password and database 0: step one
        /// gives -1640531527. Step two adds the endpoint hash plus the two shifted terms of that
        /// value. Step three adds 0 plus the shifts of the result. In the default unchecked
        /// context, every sum wraps on overflow.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                string password = this.passwordText;
                int passwordHash;
                if (password != null)
                {
                    passwordHash = password.GetHashCode();
                }
                else
                {
                    passwordHash = 0;
                }
                // Each field is folded in as hash = seed + fieldHash + (hash << 6) + (hash >> 2),
                // with the fixed seed -1640531527, so field order affects the hash; starting from
                // hash = 0 the first step reduces to seed + password hash, with a null password
                // counting as 0.
                hash = (-1640531527 + passwordHash + ((hash << 6) + (hash >> 2)));
                hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<DnsEndPoint>>(comp, this.endPointList)) + ((hash << 6) + (hash >> 2)));
                hash = (-1640531527 + this.databaseIndex + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            return 0;
        }
        
        /// <summary>
        /// Passes F#'s generic equality comparer to the comparer overload, so both hash paths fold
        /// the fields in the same way.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        
        /// <summary>
        /// Checks the database index, then the endpoints through the supplied comparer, then the
        /// password with ordinal string equality. The first mismatch returns false. An obj that is
        /// null or of any other type also gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                ConnectionConfiguration other = obj as ConnectionConfiguration;
                if (other != null)
                {
                    if (this.databaseIndex == other.databaseIndex)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<DnsEndPoint>>(comp, this.endPointList, other.endPointList))
                        {
                            return string.Equals(this.passwordText, other.passwordText);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }
        
        /// <summary>
        /// Keeps the same field order as the comparer overload. Here the endpoints go through F#'s
        /// ER-mode generic equality instead of a supplied comparer.
        /// </summary>
        public bool Equals(ConnectionConfiguration obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (this.databaseIndex == obj.databaseIndex)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<DnsEndPoint>>(this.endPointList, obj.endPointList))
                        {
                            return string.Equals(this.passwordText, obj.passwordText);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }
        
        /// <summary>
        /// The as cast turns null or any other type into false. A ConnectionConfiguration is handed
        /// to the typed overload.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ConnectionConfiguration other = obj as ConnectionConfiguration;
            if (other != null)
            {
                return this.Equals(other);
            }
            else
            {
                return false;
            }
        }
    }
}
