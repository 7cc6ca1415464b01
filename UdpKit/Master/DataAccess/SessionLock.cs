/*
 * Guards session writes with an optimistic session-number check. TryAcquireLock reads the current
 * number through a caller-supplied getter and rejects the attempt when a stored number is not
 * lower than the new one. Otherwise it passes the key, the new number and the value it read to a
 * caller-supplied setter. Result is an immutable record of that outcome, with structural equality,
 * hashing and ordering over its three fields in declaration order. Success and AttemptedWrite tell
 * "rejected before writing" apart from "setter ran but reported failure". ExistingSession carries
 * whatever the getter returned.
 */
namespace UdpKit.Master.DataAccess
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.FSharp.Core;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class SessionLock
    {
        /// <summary>
        /// The outcome of a session lock attempt.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.RecordType)]
        [Serializable]
        public sealed class Result<T> : IEquatable<Result<T>>, IStructuralEquatable, IComparable<Result<T>>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Backs Success; set once in the constructor like the other two fields.
            /// </summary>
            internal readonly bool SuccessFlag;

            internal readonly bool AttemptedWriteFlag;

            /// <summary>
            /// None (null) when the getter found no session; otherwise the number it found.
            /// </summary>
            internal readonly FSharpOption<T> ExistingSessionValue;

            /// <summary>
            /// Gets a value stating whether the lock attempt was a success.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public bool Success
            {
                get
                {
                    return this.SuccessFlag;
                }
            }

            /// <summary>
            /// Gets a value stating whether a write attempt was made during the lock function execution.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public bool AttemptedWrite
            {
                get
                {
                    return this.AttemptedWriteFlag;
                }
            }

            /// <summary>
            /// Gets the value of a prexisting session.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FSharpOption<T> ExistingSession
            {
                get
                {
                    return this.ExistingSessionValue;
                }
            }

            public Result(bool success, bool attemptedWrite, FSharpOption<T> existingSession)
            {
                this.SuccessFlag = success;
                this.AttemptedWriteFlag = attemptedWrite;
                this.ExistingSessionValue = existingSession;
            }

            /// <summary>
            /// Uses F#'s "%+A" structured formatting, which prints every field by name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UdpKit.Master.DataAccess.SessionLock.Result<T>, string>>(new PrintfFormat<FSharpFunc<UdpKit.Master.DataAccess.SessionLock.Result<T>, string>, Unit, string, string, UdpKit.Master.DataAccess.SessionLock.Result<T>>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders lexicographically: Success first, then AttemptedWrite, then ExistingSession.
            /// For example, (false, true, _) sorts before (true, false, _) because Success alone
            /// decides.
            /// </summary>
            public int CompareTo(UdpKit.Master.DataAccess.SessionLock.Result<T> obj)
            {
                if (this is UdpKit.Master.DataAccess.SessionLock.Result<T>)
                {
                    // A null argument sorts before this instance.
                    if (!(obj is UdpKit.Master.DataAccess.SessionLock.Result<T>))
                    {
                        return 1;
                    }
                    else
                    {
                        int successOrder;
                        {
                            bool mine = this.SuccessFlag;
                            bool theirs = obj.SuccessFlag;
                            // Booleans are mapped to 0 and 1, so false sorts before true.
                            if ((mine ? 1 : 0) < (theirs ? 1 : 0))
                            {
                                successOrder = -1;
                            }
                            else
                            {
                                successOrder = (mine ? 1 : 0) > (theirs ? 1 : 0) ? 1 : 0;
                            }
                        }
                        if (successOrder < 0)
                        {
                            return successOrder;
                        }
                        else
                        {
                            if (successOrder > 0)
                            {
                                return successOrder;
                            }
                            else
                            {
                                int attemptedWriteOrder;
                                {
                                    bool mine = this.AttemptedWriteFlag;
                                    bool theirs = obj.AttemptedWriteFlag;
                                    if ((mine ? 1 : 0) < (theirs ? 1 : 0))
                                    {
                                        attemptedWriteOrder = -1;
                                    }
                                    else
                                    {
                                        // Gives 1 when this instance attempted a write and the
                                        // other did not, and 0 when both match.
                                        attemptedWriteOrder = (mine ? 1 : 0) > (theirs ? 1 : 0) ? 1 : 0;
                                    }
                                }
                                if (attemptedWriteOrder < 0)
                                {
                                    return attemptedWriteOrder;
                                }
                                else
                                {
                                    if (attemptedWriteOrder > 0)
                                    {
                                        return attemptedWriteOrder;
                                    }
                                    else
                                    {
                                        // Only reached when both flags are equal; the options are
                                        // then ordered by F#'s generic comparison with the default
                                        // comparer.
                                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<T>>(LanguagePrimitives.GenericComparer, this.ExistingSessionValue, obj.ExistingSessionValue);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (obj is UdpKit.Master.DataAccess.SessionLock.Result<T>)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// A non-null argument of another type throws InvalidCastException from the cast. A
            /// null argument casts to null and so compares as 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((UdpKit.Master.DataAccess.SessionLock.Result<T>)obj);
            }

            /// <summary>
            /// Same ordering as the typed overload, except that ExistingSession is compared with
            /// the supplied comparer.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                // The cast runs before any type check, so an object of another type throws
                // InvalidCastException here instead of reaching the branch that returns 1.
                UdpKit.Master.DataAccess.SessionLock.Result<T> yourObj = (UdpKit.Master.DataAccess.SessionLock.Result<T>)obj;
                if (this is UdpKit.Master.DataAccess.SessionLock.Result<T>)
                {
                    if (!(obj is UdpKit.Master.DataAccess.SessionLock.Result<T>))
                    {
                        return 1;
                    }
                    else
                    {
                        int successOrder;
                        {
                            bool mine = this.SuccessFlag;
                            bool theirs = yourObj.SuccessFlag;
                            if ((mine ? 1 : 0) < (theirs ? 1 : 0))
                            {
                                successOrder = -1;
                            }
                            else
                            {
                                successOrder = (mine ? 1 : 0) > (theirs ? 1 : 0) ? 1 : 0;
                            }
                        }
                        if (successOrder < 0)
                        {
                            return successOrder;
                        }
                        else
                        {
                            if (successOrder > 0)
                            {
                                return successOrder;
                            }
                            else
                            {
                                int attemptedWriteOrder;
                                {
                                    bool mine = this.AttemptedWriteFlag;
                                    bool theirs = yourObj.AttemptedWriteFlag;
                                    if ((mine ? 1 : 0) < (theirs ? 1 : 0))
                                    {
                                        attemptedWriteOrder = -1;
                                    }
                                    else
                                    {
                                        attemptedWriteOrder = (mine ? 1 : 0) > (theirs ? 1 : 0) ? 1 : 0;
                                    }
                                }
                                if (attemptedWriteOrder < 0)
                                {
                                    return attemptedWriteOrder;
                                }
                                else
                                {
                                    if (attemptedWriteOrder > 0)
                                    {
                                        return attemptedWriteOrder;
                                    }
                                    else
                                    {
                                        // The caller's comparer, not the default one, decides the
                                        // order of the existing session values.
                                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<T>>(comp, this.ExistingSessionValue, yourObj.ExistingSessionValue);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (obj is UdpKit.Master.DataAccess.SessionLock.Result<T>)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Combines the fields in reverse order: ExistingSession, then AttemptedWrite, then
            /// Success. Each step computes num = constant + (field + (num &lt;&lt; 6) + (num
            /// &gt;&gt; 2)). For example, if num is 4 before the last step and Success is true,
            /// that step adds 1 + 256 + 1 = 258 to the constant.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this is UdpKit.Master.DataAccess.SessionLock.Result<T>)
                {
                    int num = 0;
                    // The option's hash comes from the supplied comparer, so it agrees with
                    // Equals(object, IEqualityComparer) given the same comparer.
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<T>>(comp, this.ExistingSessionValue) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((this.AttemptedWriteFlag ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((this.SuccessFlag ? 1 : 0) + ((num << 6) + (num >> 2)));
                    return num;
                }
                else
                {
                    return 0;
                }
            }

            public sealed override int GetHashCode()
            {
                // Uses F#'s generic equality comparer, which keeps this hash consistent with
                // Equals(object).
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares the flags directly, then the options through the supplied comparer. An
            /// argument of another type, or null, gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this is UdpKit.Master.DataAccess.SessionLock.Result<T>)
                {
                    UdpKit.Master.DataAccess.SessionLock.Result<T> result = obj as UdpKit.Master.DataAccess.SessionLock.Result<T>;
                    if (result is UdpKit.Master.DataAccess.SessionLock.Result<T>)
                    {
                        if (!(this.SuccessFlag == result.SuccessFlag))
                        {
                            return false;
                        }
                        else
                        {
                            if (!(this.AttemptedWriteFlag == result.AttemptedWriteFlag))
                            {
                                return false;
                            }
                            else
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<T>>(comp, this.ExistingSessionValue, result.ExistingSessionValue);
                            }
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
            /// Checks the fields in order and stops at the first mismatch. The option is compared
            /// with F#'s equivalence-relation equality.
            /// </summary>
            public bool Equals(UdpKit.Master.DataAccess.SessionLock.Result<T> obj)
            {
                if (this is UdpKit.Master.DataAccess.SessionLock.Result<T>)
                {
                    if (!(obj is UdpKit.Master.DataAccess.SessionLock.Result<T>))
                    {
                        return false;
                    }
                    else
                    {
                        if (!(this.SuccessFlag == obj.SuccessFlag))
                        {
                            return false;
                        }
                        else
                        {
                            if (!(this.AttemptedWriteFlag == obj.AttemptedWriteFlag))
                            {
                                return false;
                            }
                            else
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<T>>(this.ExistingSessionValue, obj.ExistingSessionValue);
                            }
                        }
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            public sealed override bool Equals(object obj)
            {
                // The as-cast yields null for null or for another type, so both give false rather
                // than throwing.
                UdpKit.Master.DataAccess.SessionLock.Result<T> result = obj as UdpKit.Master.DataAccess.SessionLock.Result<T>;
                if (result is UdpKit.Master.DataAccess.SessionLock.Result<T>)
                {
                    return this.Equals(result);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the setter if no existing session with an equal or higher session number is found.
        /// </summary>
        /// <param name="getSessionNumber">A function to get a current session number.</param>
        /// <param name="setSessionNumberIfValue">A function that gets executed if it is deemed legal to set a new session number.</param>
        /// <param name="sessionId">The key of the session to look up and possibly set.</param>
        /// <param name="newSession">The new session number to check against, and possibly set.</param>
        [CompilationArgumentCounts(new int[]
        { 
            1, 
            1, 
            1, 
            1
        })]
        public static UdpKit.Master.DataAccess.SessionLock.Result<T_> TryAcquireLock<TKey, T_>(FSharpFunc<TKey, FSharpOption<T_>> getSessionNumber, FSharpFunc<TKey, FSharpFunc<T_, FSharpFunc<FSharpOption<T_>, bool>>> setSessionNumberIfValue, TKey sessionId, T_ newSession)
        {
            // Reads through the getter. Nothing in this method holds the store between this read
            // and the setter call below.
            FSharpOption<T_> option = getSessionNumber.Invoke(sessionId);
            // Rejects when a session exists whose number is not lower than the new one. With a
            // stored 5, a new 5 or 4 is rejected; with a stored 4, a new 5 goes on to the setter.
            // With no stored session, the setter is always called.
            if (option != null && !LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<T_>(option.Value, newSession))
            {
                // Rejection reports no success and no write, and returns the blocking session so
                // the caller can inspect it.
                return new UdpKit.Master.DataAccess.SessionLock.Result<T_>(false, false, option);
            }

            // Applies the curried setter to all three arguments at once. It receives the option
            // read above along with the key and the new number.
            bool written = FSharpFunc<TKey, T_>.InvokeFast<FSharpOption<T_>, bool>(setSessionNumberIfValue, sessionId, newSession, option);
            // Success reflects only the setter's return value. AttemptedWrite is true even when
            // the setter returns false.
            return new UdpKit.Master.DataAccess.SessionLock.Result<T_>(written, true, option);
        }
    }
}
