/*
 * Splits a sequence into consecutive F# lists of at most length items. ChunkSequenceGenerator
 * first yields the leading length items as one list; if more items remain, it splices in the
 * result of recursively splitting the rest. SplitIntoChunks forces the whole result into a list.
 * For example, length 2 over [1;2;3;4;5] gives [[1;2];[3;4];[5]]. An empty input gives [[]],
 * because the first chunk is yielded before any length check. Each level enumerates xs again
 * through Length, Truncate and Skip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Linq;

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
public static class Seq
{
  internal static Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Collections.FSharpList<T>> SplitIntoChunks<T>(int length, System.Collections.Generic.IEnumerable<T> xs)
  {
    // ToList runs the generator and every nested split immediately, so no laziness survives to the
    // caller.
    return SeqModule.ToList<Microsoft.FSharp.Collections.FSharpList<T>>(new Seq.ChunkSequenceGenerator<T>(length, xs, 0, null));
  }
  
  [System.SerializableAttribute()]
  [System.Runtime.CompilerServices.SpecialName]
  [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  internal sealed class ChunkSequenceGenerator<T> : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<Microsoft.FSharp.Collections.FSharpList<T>>
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int length;
    public System.Collections.Generic.IEnumerable<T> xs;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int pc;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Microsoft.FSharp.Collections.FSharpList<T> current;
    
    public ChunkSequenceGenerator(int length, System.Collections.Generic.IEnumerable<T> xs, int pc, Microsoft.FSharp.Collections.FSharpList<T> current)
    {
      this.length = length;
      this.xs = xs;
      this.pc = pc;
      this.current = current;
    }
    
    /// <summary>
    /// The return code tells the sequence base what happened: 1 after setting current to a value to
    /// yield, 2 after setting next to a sequence to flatten in its place, and 0 when done.
    /// </summary>
    public override int GenerateNext(ref System.Collections.Generic.IEnumerable<Microsoft.FSharp.Collections.FSharpList<T>> next)
    {
        switch (this.pc)
        {
          case 1:
            // Length walks the whole remaining input. A chunk follows only when strictly more than
            // length items remain; exactly length items end after one chunk.
            if (SeqModule.Length<T>(this.xs) > this.length)
            {
              this.pc = 2;
              // Each recursive call skips another length items. With 5 items and length 2, the
              // levels see 5, 3 and 1 items.
              next = Seq.SplitIntoChunks<T>(this.length, SeqModule.Skip<T>(this.length, this.xs));
              return 2;
            }
            break;
          // After handing off to the nested sequence, or after Close, there is nothing left to
          // produce.
          case 2:
          case 3:
            break;
          default:
            this.pc = 1;
            // Truncate takes up to length items without failing on a shorter input, so the final
            // chunk may be short.
            this.current = SeqModule.ToList<T>(SeqModule.Truncate<T>(this.length, this.xs));
            return 1;
        }
        this.pc = 3;
        // current is cleared on completion, so LastGenerated returns null afterwards.
        this.current = null;
        return 0;
    }
    
    /// <summary>
    /// This jumps straight to the finished state; there is nothing to release.
    /// </summary>
    public override void Close()
    {
      this.pc = 3;
    }
    
    public override bool CheckClose
    {
      get
      {
        // False because the generator holds no resources needing cleanup on early exit.
        return false;
      }
    }
    
    public override Microsoft.FSharp.Collections.FSharpList<T> LastGenerated
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      get
      {
        return this.current;
      }
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override System.Collections.Generic.IEnumerator<Microsoft.FSharp.Collections.FSharpList<T>> GetFreshEnumerator()
    {
      // A new enumerator restarts at pc 0 with the same length and xs, so each enumeration
      // recomputes its chunks from xs.
      return new Seq.ChunkSequenceGenerator<T>(this.length, this.xs, 0, null);
    }
  }
}
