/*
 * Keeps per-block lists of instance mesh indices and their per-instance colors, three or four
 * Color32 entries per instance. Closing a block can sort instances by mesh index and record runs
 * of equal indices, and the block also drives a chain of animators. Blocks are linked into a
 * doubly linked list through InsertIn and Remove and can be recycled through PutBackInPool and
 * PullBackFromPool. Sorting and run building borrow static buffers shared by every block;
 * PrepareInstanciedMeshBlockMemoryIFN must allocate them before any Close that sorts or builds
 * runs, and a static lock flag is asserted so that only one Close uses them at a time.
 * InstanciedMeshBlockAnimator is the base for animators: the block calls its start, end, interrupt
 * and forget hooks as animators are started, finish, are replaced or are cleared.
 */
using System;

using Cyrotor;

public class InstanciedMeshBlock
{
    /// <summary>
    /// Neighbours in the doubly linked list; both are null when the block is not inserted or was
    /// inserted into an empty list.
    /// </summary>
    private InstanciedMeshBlock next;
    private InstanciedMeshBlock previous;
    /// <summary>
    /// Holds one mesh index per instance, in non-decreasing order after CloseAndSort.
    /// </summary>
    public System.Collections.Generic.List<int> MeshIndices;
    /// <summary>
    /// Holds PixelsPerInstance consecutive colors per instance, so instance i owns entries
    /// i*PixelsPerInstance up to i*PixelsPerInstance+PixelsPerInstance-1. Close asserts that the
    /// count is a multiple of PixelsPerInstance.
    /// </summary>
    public System.Collections.Generic.List<UnityEngine.Color32> MeshColors;
    /// <summary>
    /// Close fills this with pairs of mesh index and exclusive end position in MeshIndices, one
    /// pair per run of equal consecutive indices. Each run starts where the previous pair ends, and
    /// the first starts at 0.
    /// </summary>
    public System.Collections.Generic.List<int> PerTypeIndices;
    /// <summary>
    /// The constructor sets this back to false, so a new block starts uninserted.
    /// </summary>
    private bool inserted = true;
    private bool closed;
    private bool hasPerTypeIndices;
    private bool inPool;
    /// <summary>
    /// When true, matrixIndex holds the opposite of the normal index passed to
    /// SetNormalMatrixIndex.
    /// </summary>
    private bool invertMatrixIndex;
    /// <summary>
    /// Treated as 0 or 1, since both the InvertMatrixIndex setter and SetNormalMatrixIndex compute
    /// 1 minus a value.
    /// </summary>
    private int matrixIndex;
    private ulong layerMask;
    private int pixelsPerInstance;
    /// <summary>
    /// Head of the active animator chain; later animators hang off NextAnimator and Animate starts
    /// them one after another.
    /// </summary>
    private InstanciedMeshBlockAnimator animator;

    /// <summary>
    /// Static sort state shared by every block: the lock is set while Close uses the buffers, and
    /// Close asserts that it is clear on entry.
    /// </summary>
    private static bool bufferForSortlocked;
    private static UnityEngine.Color32[] colorBufferForSort;
    private static int[] intBufferForSort;
    private static int[] stackForSort;

    /// <summary>
    /// pixelsPerInstance must be 3 or 4, matching the two sort routines and the color layout.
    /// </summary>
    public InstanciedMeshBlock(int pixelsPerInstance)
    {
        Diagnostics.Assert((pixelsPerInstance == 3) || (pixelsPerInstance == 4));
        this.pixelsPerInstance = pixelsPerInstance;
        this.MeshIndices = new System.Collections.Generic.List<int>();
        this.MeshColors = new System.Collections.Generic.List<UnityEngine.Color32>();
        this.PerTypeIndices = new System.Collections.Generic.List<int>();
        this.inserted = false;
        this.matrixIndex = 0;
        this.layerMask = 0u;
        this.inPool = false;
        this.invertMatrixIndex = false;
    }

    /// <summary>
    /// The following block in the list, or null at the end or when the block is not inserted.
    /// </summary>
    public InstanciedMeshBlock Next
    {
        get
        {
            return next;
        }
    }

    /// <summary>
    /// Counts instances rather than colors.
    /// </summary>
    public bool Empty
    {
        get
        {
            return this.MeshIndices.Count == 0;
        }
    }

    public bool Inserted
    {
        get
        {
            return this.inserted;
        }
    }

    public bool Closed
    {
        get
        {
            return this.closed;
        }
    }

    public bool HasPerTypeIndices
    {
        get
        {
            return this.hasPerTypeIndices;
        }
    }

    public int MatrixIndex
    {
        get
        {
            return this.matrixIndex;
        }
    }

    public bool InvertMatrixIndex
    {
        get
        {
            return this.invertMatrixIndex;
        }
        set
        {
            if (value != this.invertMatrixIndex)
            {
                this.invertMatrixIndex = value;
                // Toggling the flag flips the stored index between 0 and 1, so it stays the
                // inverse of the normal index. Setting the same value again changes nothing.
                this.matrixIndex = 1 - this.matrixIndex;
            }
        }
    }

    public ulong LayerMask
    {
        get
        {
            return this.layerMask;
        }
    }

    public int PixelsPerInstance
    {
        get
        {
            return this.pixelsPerInstance;
        }
    }

    /// <summary>
    /// Allocates the shared buffers once, and later calls do nothing. The 1,000,000-entry color
    /// buffer limits a sorted block to 333,333 instances with 3 pixels or 250,000 with 4, and the
    /// stack holds 100 pending (left, right) ranges.
    /// </summary>
    public static void PrepareInstanciedMeshBlockMemoryIFN()
    {
        if (InstanciedMeshBlock.colorBufferForSort == null)
        {
            const int InstanciedMeshArrayBufferSize = 1000000;
            InstanciedMeshBlock.colorBufferForSort = new UnityEngine.Color32[InstanciedMeshArrayBufferSize];
            InstanciedMeshBlock.intBufferForSort = new int[InstanciedMeshArrayBufferSize];
            InstanciedMeshBlock.stackForSort = new int[200];
            bufferForSortlocked = false;
        } // End - if.
    }

    /// <summary>
    /// Requires this block to be empty, out of the pool, not closed and not inserted, with the same
    /// PixelsPerInstance as other. It copies the lists and the closed, per-type, matrix and layer
    /// state, so a closed source yields a closed copy with its runs. List links and animators are
    /// not copied.
    /// </summary>
    public void CopyFrom(InstanciedMeshBlock other)
    {
        Cyrotor.Diagnostics.Assert(!inPool);
        Cyrotor.Diagnostics.Assert(!closed);
        Cyrotor.Diagnostics.Assert(!this.inserted);
        Cyrotor.Diagnostics.Assert(this.MeshIndices.Count == 0);
        Cyrotor.Diagnostics.Assert(this.MeshColors.Count == 0);
        Cyrotor.Diagnostics.Assert(this.PerTypeIndices.Count == 0);
        Cyrotor.Diagnostics.Assert(this.PixelsPerInstance == other.PixelsPerInstance);
        this.MeshIndices.AddRange(other.MeshIndices);
        this.MeshColors.AddRange(other.MeshColors);
        this.PerTypeIndices.AddRange(other.PerTypeIndices);
        Cyrotor.Diagnostics.Assert(this.MeshIndices.Count == other.MeshIndices.Count);
        Cyrotor.Diagnostics.Assert(this.MeshColors.Count == other.MeshColors.Count);
        Cyrotor.Diagnostics.Assert(this.PerTypeIndices.Count == other.PerTypeIndices.Count);
        this.hasPerTypeIndices = other.hasPerTypeIndices;
        this.invertMatrixIndex = other.invertMatrixIndex;
        this.matrixIndex = other.matrixIndex;
        this.layerMask = other.layerMask;
        this.closed = other.closed;
    }

    /// <summary>
    /// Only asserts that the block is out of the pool; unlike SetNormalMatrixIndex, an inserted
    /// block is not re-added to any holder.
    /// </summary>
    public void SetLayerMask(ulong layerMask)
    {
        Cyrotor.Diagnostics.Assert(!inPool);
        this.layerMask = layerMask;
    }

    /// <summary>
    /// The stored index is the inverse of matrixIndex when InvertMatrixIndex is set, so with the
    /// flag on, passing 0 stores 1.
    /// </summary>
    public void SetNormalMatrixIndex(int matrixIndex, InstanciedMeshHolders meshHolders)
    {
        Cyrotor.Diagnostics.Assert(!inPool);
        int newMatrixIndex = this.invertMatrixIndex ? (1 - matrixIndex) : matrixIndex;
        if (newMatrixIndex != this.matrixIndex)
        {
            this.matrixIndex = newMatrixIndex;
            // When the index changes, an inserted block is removed from meshHolders and added
            // again; a block that is not inserted only records the new value.
            if (this.Inserted)
            {
                meshHolders.RemoveInstanciedMeshBlock(this);
                meshHolders.AddInstanciedMeshBlock(this);
            } // End - if.
        } // End - if.
    }

    /// <summary>
    /// With addAtEnd and an existing chain, animator is appended after the last one and starts only
    /// when Animate reaches it. Otherwise every animator in the current chain gets
    /// OnAnimatorInterrupted in order. The chain is then replaced by animator along with its own
    /// NextAnimator links, and the new head gets OnAnimationStart at currentTime. Passing null
    /// without addAtEnd just interrupts and drops the chain, and with no current chain addAtEnd has
    /// no effect.
    /// </summary>
    public void SetAnimator(InstanciedMeshBlockAnimator animator, float currentTime, bool addAtEnd)
    {
        if (this.animator != null)
        {
            if (addAtEnd)
            {
                InstanciedMeshBlockAnimator lastAnimator = this.animator;
                while (lastAnimator.NextAnimator != null)
                {
                    lastAnimator = lastAnimator.NextAnimator;
                } // End - while.
                lastAnimator.SetNextAnimator(animator);
            }
            else
            {
                while (this.animator != null)
                {
                    this.animator.OnAnimatorInterrupted(this, currentTime);
                    this.animator = this.animator.NextAnimator;
                } // End - while.
                this.animator = animator;
                if (this.animator != null)
                {
                    this.animator.OnAnimationStart(this, currentTime);
                } // End - if.
            } // End - else.
        }
        else
        {
            this.animator = animator;
            if (this.animator != null)
            {
                this.animator.OnAnimationStart(this, currentTime);
            } // End - if.
        } // End - else.
    }

    /// <summary>
    /// Runs animators in chain order until one is still in progress or the chain ends. A returned
    /// time at or before unityTime means the animator has finished. OnAnimationEnd is then called,
    /// and the next animator starts at that returned time rather than at unityTime and is animated
    /// in the same call. Example: at unityTime 10, a first animator returning 8 ends and the second
    /// starts at 8; if the second returns 12, the method returns false with the second as head.
    /// </summary>
    public bool Animate(float unityTime)
    {
        if (this.animator != null)
        {
            do
            {
                float animateUnityTime = this.animator.Animate(this, unityTime);
                if (animateUnityTime <= unityTime)
                {
                    bool result = this.animator.OnAnimationEnd(this);
                    this.animator = this.animator.NextAnimator;
                    if (this.animator != null)
                    {
                        this.animator.OnAnimationStart(this, animateUnityTime);
                    } // End - if.
                    // A true result from OnAnimationEnd stops the loop after the next animator has
                    // been started, and that animator is first animated on the following call.
                    if (result)
                    {
                        return result;
                    } // End - if.
                }
                else
                {
                    return false;
                } // End - if.
            }
            while (this.animator != null);
        } // End - if.
        // Also returns false when no animator is set.
        return false;
    }

    /// <summary>
    /// Sorts instances by mesh index and builds PerTypeIndices, so each distinct mesh index forms
    /// exactly one run.
    /// </summary>
    public void CloseAndSort()
    {
        Close(true, true);
    }

    /// <summary>
    /// Builds PerTypeIndices in the current order, so unsorted input can give several runs for the
    /// same mesh index: [4, 1, 4] gives three pairs.
    /// </summary>
    public void CloseAndBuildPerTypeIndice()
    {
        Close(false, true);
    }

    /// <summary>
    /// Closes without runs, and HasPerTypeIndices stays false.
    /// </summary>
    public void CloseDontSort()
    {
        Close(false, false);
    }

    /// <summary>
    /// Each animator in the chain gets OnAnimatorForgotten before the chain is dropped. The matrix
    /// index, layer mask, PixelsPerInstance and list links are kept, and clearing closed lets the
    /// block be filled and closed again.
    /// </summary>
    public void Clear()
    {
        while (this.animator != null)
        {
            this.animator.OnAnimatorForgotten(this);
            this.animator = this.animator.NextAnimator;
        } // End - while.
        this.MeshIndices.Clear();
        this.MeshColors.Clear();
        this.PerTypeIndices.Clear();
        this.closed = false;
        this.hasPerTypeIndices = false;
    }

    /// <summary>
    /// Besides clearing, this zeroes PixelsPerInstance, so PullBackFromPool must supply 3 or 4
    /// again. Many methods assert that the block is out of the pool.
    /// </summary>
    public void PutBackInPool()
    {
        Cyrotor.Diagnostics.Assert(!inPool);
        Clear();
        this.pixelsPerInstance = 0;
        this.invertMatrixIndex = false;
        this.inPool = true;
    }

    public void PullBackFromPool(int pixelsPerInstance)
    {
        Cyrotor.Diagnostics.Assert((pixelsPerInstance == 3) || (pixelsPerInstance == 4));
        Cyrotor.Diagnostics.Assert(inPool);
        inPool = false;
        this.pixelsPerInstance = pixelsPerInstance;
    }

    /// <summary>
    /// Places this block in front of next, taking next's previous link as its own. A null next
    /// stands for an empty list and leaves the block unlinked but marked inserted. The block must
    /// be out of the pool, unlinked and not inserted.
    /// </summary>
    public void InsertIn(InstanciedMeshBlock next)
    {
        Cyrotor.Diagnostics.Assert(!inPool);
        Cyrotor.Diagnostics.Assert(this.next == null);
        Cyrotor.Diagnostics.Assert(this.previous == null);
        Cyrotor.Diagnostics.Assert(!inserted);
        if (next != null) // If list is not empty.
        {
            this.previous = next.previous;
            next.previous = this;
            this.next = next;
        }
        else
        {
            this.previous = null;
            this.next = null;
        } // End - if.
        this.inserted = true;
        Cyrotor.Diagnostics.Assert(inserted);
    }

    /// <summary>
    /// Joins the neighbours to each other, then clears this block's links and inserted flag so that
    /// it can be inserted again.
    /// </summary>
    public void Remove()
    {
        Cyrotor.Diagnostics.Assert(!inPool);
        Cyrotor.Diagnostics.Assert(inserted);
        if (this.previous != null)
        {
            this.previous.next = this.next;
        } // End - if.
        if (this.next != null)
        {
            this.next.previous = this.previous;
        } // End - if.
        this.next = null;
        this.previous = null;
        this.inserted = false;
    }

    /// <summary>
    /// Iterative quicksort of meshIndicesBuffer[0..size) into non-decreasing order that moves the
    /// three colors of each instance along with its index. stack holds (left, right) pairs, and
    /// stackIndex counts the pending pairs. Each pass moves the middle element to right as pivot,
    /// gathers every element not greater than it at the front, then drops the pivot at the
    /// boundary. Example: [5, 1, 3] with pivot 1 becomes [1, 3, 5] with boundary 0 and pushes range
    /// (1, 2), which then partitions around 3 and pushes nothing.
    /// </summary>
    private static void QuickSortInArray3(int[] stack, int[] meshIndicesBuffer, UnityEngine.Color32[] colorBuffer, int size)
    {
        Cyrotor.Diagnostics.Assert(size > 0);
        // Initialize the stack.
        stack[0] = 0;
        // size must be at least 1; a single element pops (0, 0), partitions trivially and pushes
        // nothing.
        stack[1] = size - 1;
        // Initialize the stack index.
        int stackIndex = 1;
        // While there is an element in the stack.
        while (stackIndex > 0)
        {
            // Get an element from the stack.
            stackIndex--;
            int left = stack[(stackIndex * 2)];
            int right = stack[(stackIndex * 2) + 1];
            // Max/Min
            Cyrotor.Diagnostics.Assert(left <= right);
            // Compute the pivot.
            int pivot = (left + right) >> 1;
            // Sanity check.
            Cyrotor.Diagnostics.Assert(left <= pivot);
            Cyrotor.Diagnostics.Assert(pivot <= right);
            // Initialize the new pivot.
            // NOTE: This variable is initialized here only to remove the compilator warning (not real use).
            int pivotNew = 0;
            // Sanity check.
            Cyrotor.Diagnostics.Assert(left <= pivot);
            Cyrotor.Diagnostics.Assert(pivot <= right);
            // Get meshIndex pivo.
            int meshIndexPivot = meshIndicesBuffer[pivot];
            int tmp = meshIndicesBuffer[pivot];
            meshIndicesBuffer[pivot] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = tmp;
            // Swap pivot.
            int offsetPivotColorArray = pivot * 3;
            // Instance i's colors are entries i*3, i*3+1 and i*3+2 of colorBuffer, so each index
            // swap is repeated as three color swaps.
            UnityEngine.Color32 tmpPivotColor = colorBuffer[offsetPivotColorArray];
            UnityEngine.Color32 tmpPivotColorPlus1 = colorBuffer[offsetPivotColorArray + 1];
            UnityEngine.Color32 tmpPivotColorPlus2 = colorBuffer[offsetPivotColorArray + 2];
            int offsetRightColorArray = right * 3;
            colorBuffer[offsetPivotColorArray] = colorBuffer[offsetRightColorArray];
            colorBuffer[offsetPivotColorArray + 1] = colorBuffer[offsetRightColorArray + 1];
            colorBuffer[offsetPivotColorArray + 2] = colorBuffer[offsetRightColorArray + 2];
            colorBuffer[offsetRightColorArray] = tmpPivotColor;
            colorBuffer[offsetRightColorArray + 1] = tmpPivotColorPlus1;
            colorBuffer[offsetRightColorArray + 2] = tmpPivotColorPlus2;
            // Get the range.
            int range = left;
            // Loop for element less than right element.
            for (int index = left; index < right; index++)
            {
                // Is elem less than pivot ?
                if (meshIndexPivot >= meshIndicesBuffer[index])
                {
                    // Swap range index with current index.
                    int tmpInt2 = meshIndicesBuffer[index];
                    meshIndicesBuffer[index] = meshIndicesBuffer[range];
                    meshIndicesBuffer[range] = tmpInt2;
                    // Swap color.
                    int offsetColorArray = index * 3;
                    UnityEngine.Color32 tmpColor32 = colorBuffer[offsetColorArray];
                    UnityEngine.Color32 tmpColor32Plus1 = colorBuffer[offsetColorArray + 1];
                    UnityEngine.Color32 tmpColor32Plus2 = colorBuffer[offsetColorArray + 2];
                    int offsetRangeColorArray = range * 3;
                    colorBuffer[offsetColorArray] = colorBuffer[offsetRangeColorArray];
                    colorBuffer[offsetColorArray + 1] = colorBuffer[offsetRangeColorArray + 1];
                    colorBuffer[offsetColorArray + 2] = colorBuffer[offsetRangeColorArray + 2];
                    colorBuffer[offsetRangeColorArray] = tmpColor32;
                    colorBuffer[offsetRangeColorArray + 1] = tmpColor32Plus1;
                    colorBuffer[offsetRangeColorArray + 2] = tmpColor32Plus2;
                    // Next range index.
                    range++;
                }
            }
            // Swap range element with pivot element.
            int tmpInt = meshIndicesBuffer[range];
            // The pivot, parked at right, moves to the boundary, so every element before it is not
            // greater and every element after it is greater; values equal to the pivot end up on
            // the left.
            meshIndicesBuffer[range] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = tmpInt;
            int offsetColorArray2 = range * 3;
            UnityEngine.Color32 tmpColor322 = colorBuffer[offsetColorArray2];
            UnityEngine.Color32 tmpColor32Plus12 = colorBuffer[offsetColorArray2 + 1];
            UnityEngine.Color32 tmpColor32Plus22 = colorBuffer[offsetColorArray2 + 2];
            int offsetRightColorArray2 = right * 3;
            colorBuffer[offsetColorArray2] = colorBuffer[offsetRightColorArray2];
            colorBuffer[offsetColorArray2 + 1] = colorBuffer[offsetRightColorArray2 + 1];
            colorBuffer[offsetColorArray2 + 2] = colorBuffer[offsetRightColorArray2 + 2];
            colorBuffer[offsetRightColorArray2] = tmpColor322;
            colorBuffer[offsetRightColorArray2 + 1] = tmpColor32Plus12;
            colorBuffer[offsetRightColorArray2 + 2] = tmpColor32Plus22;
            // Save new pivot.
            pivotNew = range;
            // If right range is not empty.
            if (((pivotNew + 1) < right))
            {
                // A part is pushed only if it spans at least two elements, since a single element
                // is already in place. The right part is pushed first, so the left part is popped
                // first.
                stack[stackIndex * 2] = pivotNew + 1;
                stack[(stackIndex * 2) + 1] = right;
                stackIndex++;
            }
            // If left range is not empty.
            if ((left < (pivotNew - 1)))
            {
                stack[stackIndex * 2] = left;
                stack[(stackIndex * 2) + 1] = pivotNew - 1;
                stackIndex++;
            }
        }
    }

    /// <summary>
    /// Same algorithm as QuickSortInArray3, with four colors per instance stored at i*4 to i*4+3.
    /// </summary>
    private static void QuickSortInArray4(int[] stack, int[] meshIndicesBuffer, UnityEngine.Color32[] colorBuffer, int size)
    {
        Cyrotor.Diagnostics.Assert(size > 0);
        // Initialize the stack.
        stack[0] = 0;
        stack[1] = size - 1;
        // Initialize the stack index.
        int stackIndex = 1;
        // While there is an element in the stack.
        while (stackIndex > 0)
        {
            // Get an element from the stack.
            stackIndex--;
            int left = stack[(stackIndex * 2)];
            int right = stack[(stackIndex * 2) + 1];
            // Max/Min
            Cyrotor.Diagnostics.Assert(left <= right);
            // Compute the pivot.
            int pivot = (left + right) >> 1;
            // Sanity check.
            Cyrotor.Diagnostics.Assert(left <= pivot);
            Cyrotor.Diagnostics.Assert(pivot <= right);
            // Initialize the new pivot.
            // NOTE: This variable is initialized here only to remove the compilator warning (not real use).
            int pivotNew = 0;
            // Sanity check.
            Cyrotor.Diagnostics.Assert(left <= pivot);
            Cyrotor.Diagnostics.Assert(pivot <= right);
            // Get meshIndex pivo.
            int meshIndexPivot = meshIndicesBuffer[pivot];
            int tmp = meshIndicesBuffer[pivot];
            meshIndicesBuffer[pivot] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = tmp;
            // Swap pivot.
            int offsetPivotColorArray = pivot * 4;
            UnityEngine.Color32 tmpPivotColor = colorBuffer[offsetPivotColorArray];
            UnityEngine.Color32 tmpPivotColorPlus1 = colorBuffer[offsetPivotColorArray + 1];
            UnityEngine.Color32 tmpPivotColorPlus2 = colorBuffer[offsetPivotColorArray + 2];
            UnityEngine.Color32 tmpPivotColorPlus3 = colorBuffer[offsetPivotColorArray + 3];
            int offsetRightColorArray = right * 4;
            colorBuffer[offsetPivotColorArray] = colorBuffer[offsetRightColorArray];
            colorBuffer[offsetPivotColorArray + 1] = colorBuffer[offsetRightColorArray + 1];
            colorBuffer[offsetPivotColorArray + 2] = colorBuffer[offsetRightColorArray + 2];
            colorBuffer[offsetPivotColorArray + 3] = colorBuffer[offsetRightColorArray + 3];
            colorBuffer[offsetRightColorArray] = tmpPivotColor;
            colorBuffer[offsetRightColorArray + 1] = tmpPivotColorPlus1;
            colorBuffer[offsetRightColorArray + 2] = tmpPivotColorPlus2;
            colorBuffer[offsetRightColorArray + 3] = tmpPivotColorPlus3;
            // Get the range.
            int range = left;
            // Loop for element less than right element.
            for (int index = left; index < right; index++)
            {
                // Is elem less than pivot ?
                if (meshIndexPivot >= meshIndicesBuffer[index])
                {
                    // Swap range index with current index.
                    int tmpInt2 = meshIndicesBuffer[index];
                    meshIndicesBuffer[index] = meshIndicesBuffer[range];
                    meshIndicesBuffer[range] = tmpInt2;
                    // Swap color.
                    int offsetColorArray = index * 4;
                    UnityEngine.Color32 tmpColor32 = colorBuffer[offsetColorArray];
                    UnityEngine.Color32 tmpColor32Plus1 = colorBuffer[offsetColorArray + 1];
                    UnityEngine.Color32 tmpColor32Plus2 = colorBuffer[offsetColorArray + 2];
                    UnityEngine.Color32 tmpColor32Plus3 = colorBuffer[offsetColorArray + 3];
                    int offsetRangeColorArray = range * 4;
                    colorBuffer[offsetColorArray] = colorBuffer[offsetRangeColorArray];
                    colorBuffer[offsetColorArray + 1] = colorBuffer[offsetRangeColorArray + 1];
                    colorBuffer[offsetColorArray + 2] = colorBuffer[offsetRangeColorArray + 2];
                    colorBuffer[offsetColorArray + 3] = colorBuffer[offsetRangeColorArray + 3];
                    colorBuffer[offsetRangeColorArray] = tmpColor32;
                    colorBuffer[offsetRangeColorArray + 1] = tmpColor32Plus1;
                    colorBuffer[offsetRangeColorArray + 2] = tmpColor32Plus2;
                    colorBuffer[offsetRangeColorArray + 3] = tmpColor32Plus3;
                    // Next range index.
                    range++;
                }
            }
            // Swap range element with pivot element.
            int tmpInt = meshIndicesBuffer[range];
            meshIndicesBuffer[range] = meshIndicesBuffer[right];
            meshIndicesBuffer[right] = tmpInt;
            int offsetColorArray2 = range * 4;
            UnityEngine.Color32 tmpColor322 = colorBuffer[offsetColorArray2];
            UnityEngine.Color32 tmpColor32Plus12 = colorBuffer[offsetColorArray2 + 1];
            UnityEngine.Color32 tmpColor32Plus22 = colorBuffer[offsetColorArray2 + 2];
            UnityEngine.Color32 tmpColor32Plus32 = colorBuffer[offsetColorArray2 + 3];
            int offsetRightColorArray2 = right * 4;
            colorBuffer[offsetColorArray2] = colorBuffer[offsetRightColorArray2];
            colorBuffer[offsetColorArray2 + 1] = colorBuffer[offsetRightColorArray2 + 1];
            colorBuffer[offsetColorArray2 + 2] = colorBuffer[offsetRightColorArray2 + 2];
            colorBuffer[offsetColorArray2 + 3] = colorBuffer[offsetRightColorArray2 + 3];
            colorBuffer[offsetRightColorArray2] = tmpColor322;
            colorBuffer[offsetRightColorArray2 + 1] = tmpColor32Plus12;
            colorBuffer[offsetRightColorArray2 + 2] = tmpColor32Plus22;
            colorBuffer[offsetRightColorArray2 + 3] = tmpColor32Plus32;
            // Save new pivot.
            pivotNew = range;
            // If right range is not empty.
            if (((pivotNew + 1) < right))
            {
                stack[stackIndex * 2] = pivotNew + 1;
                stack[(stackIndex * 2) + 1] = right;
                stackIndex++;
            }
            // If left range is not empty.
            if ((left < (pivotNew - 1)))
            {
                stack[stackIndex * 2] = left;
                stack[(stackIndex * 2) + 1] = pivotNew - 1;
                stackIndex++;
            }
        }
    }

    private static void QuickSortInArray3(int[] meshIndicesBuffer, UnityEngine.Color32[] colorBuffer, int left, int right)
    {
        if (right > left)
        {
            int pivot = (left + right) >> 1;
            int pivotNew = QuickSortPartitionInArray3(meshIndicesBuffer, colorBuffer, left, right, pivot);
            QuickSortInArray3(meshIndicesBuffer, colorBuffer, left, pivotNew - 1);
            QuickSortInArray3(meshIndicesBuffer, colorBuffer, pivotNew + 1, right);
        }
    }

    private static int QuickSortPartitionInArray3(int[] meshIndicesBuffer, UnityEngine.Color32[] colorBuffer, int left, int right, int pivot)
    {
        Cyrotor.Diagnostics.Assert(left <= pivot);
        Cyrotor.Diagnostics.Assert(pivot <= right);
        // Get meshIndex pivot.
        int meshIndexPivot = meshIndicesBuffer[pivot];
        int tmp = meshIndicesBuffer[pivot];
        meshIndicesBuffer[pivot] = meshIndicesBuffer[right];
        meshIndicesBuffer[right] = tmp;
        // Swap pivot.
        int offsetPivotColorArray = pivot * 3;
        UnityEngine.Color32 tmpPivotColor = colorBuffer[offsetPivotColorArray];
        UnityEngine.Color32 tmpPivotColorPlus1 = colorBuffer[offsetPivotColorArray + 1];
        UnityEngine.Color32 tmpPivotColorPlus2 = colorBuffer[offsetPivotColorArray + 2];
        int offsetRightColorArray = right * 3;
        colorBuffer[offsetPivotColorArray] = colorBuffer[offsetRightColorArray];
        colorBuffer[offsetPivotColorArray + 1] = colorBuffer[offsetRightColorArray + 1];
        colorBuffer[offsetPivotColorArray + 2] = colorBuffer[offsetRightColorArray + 2];
        colorBuffer[offsetRightColorArray] = tmpPivotColor;
        colorBuffer[offsetRightColorArray + 1] = tmpPivotColorPlus1;
        colorBuffer[offsetRightColorArray + 2] = tmpPivotColorPlus2;
        // Get the range.
        int range = left;
        // Loop for element less than right element.
        for (int index = left; index < right; index++)
        {
            // Is elem less than pivot ?
            if (meshIndexPivot >= meshIndicesBuffer[index])
            {
                // Swap range index with current index.
                int tmpInt2 = meshIndicesBuffer[index];
                meshIndicesBuffer[index] = meshIndicesBuffer[range];
                meshIndicesBuffer[range] = tmpInt2;
                // Swap color.
                int offsetColorArray = index * 3;
                UnityEngine.Color32 tmpColor32 = colorBuffer[offsetColorArray];
                UnityEngine.Color32 tmpColor32Plus1 = colorBuffer[offsetColorArray + 1];
                UnityEngine.Color32 tmpColor32Plus2 = colorBuffer[offsetColorArray + 2];
                int offsetRangeColorArray = range * 3;
                colorBuffer[offsetColorArray] = colorBuffer[offsetRangeColorArray];
                colorBuffer[offsetColorArray + 1] = colorBuffer[offsetRangeColorArray + 1];
                colorBuffer[offsetColorArray + 2] = colorBuffer[offsetRangeColorArray + 2];
                colorBuffer[offsetRangeColorArray] = tmpColor32;
                colorBuffer[offsetRangeColorArray + 1] = tmpColor32Plus1;
                colorBuffer[offsetRangeColorArray + 2] = tmpColor32Plus2;
                // Next range index.
                range++;
            }
        }
        // Swap range element with pivot element.
        int tmp2 = meshIndicesBuffer[range];
        meshIndicesBuffer[range] = meshIndicesBuffer[right];
        meshIndicesBuffer[right] = tmp2;
        int offsetColorArray2 = range * 3;
        UnityEngine.Color32 tmpColor322 = colorBuffer[offsetColorArray2];
        UnityEngine.Color32 tmpColor32Plus12 = colorBuffer[offsetColorArray2 + 1];
        UnityEngine.Color32 tmpColor32Plus22 = colorBuffer[offsetColorArray2 + 2];
        int offsetRightColorArray2 = right * 3;
        colorBuffer[offsetColorArray2] = colorBuffer[offsetRightColorArray2];
        colorBuffer[offsetColorArray2 + 1] = colorBuffer[offsetRightColorArray2 + 1];
        colorBuffer[offsetColorArray2 + 2] = colorBuffer[offsetRightColorArray2 + 2];
        colorBuffer[offsetRightColorArray2] = tmpColor322;
        colorBuffer[offsetRightColorArray2 + 1] = tmpColor32Plus12;
        colorBuffer[offsetRightColorArray2 + 2] = tmpColor32Plus22;
        return range;
    }

    /// <summary>
    /// Requires an open block out of the pool, an empty PerTypeIndices and a color count that is a
    /// multiple of PixelsPerInstance. With sort, a non-empty block is copied into the shared
    /// buffers, sorted, copied back, and its runs are built from the sorted array. With only
    /// buildPerTypeIndice, runs are built from a copy of the current order. HasPerTypeIndices ends
    /// true when either flag is set, even for an empty block whose PerTypeIndices stay empty.
    /// </summary>
    private void Close(bool sort, bool buildPerTypeIndice)
    {
        Cyrotor.Diagnostics.Assert(!inPool);
        Cyrotor.Diagnostics.Assert(!closed);
        Cyrotor.Diagnostics.Assert(!bufferForSortlocked);
        Cyrotor.Diagnostics.Assert(this.PerTypeIndices.Count == 0);
        Cyrotor.Diagnostics.Assert((this.MeshColors.Count % this.PixelsPerInstance) == 0);

        // If should sort
        if (sort)
        {
            // If there is at least one instance
            if (this.MeshIndices.Count > 0)
            {
                // Lock buffer.
                bufferForSortlocked = true;

                // Copy in arrays.
                int count = this.MeshIndices.Count;
                // The lock covers the whole time the shared buffers hold this block's data.
                // List.CopyTo needs PrepareInstanciedMeshBlockMemoryIFN to have allocated the
                // buffers and the data to fit in them.
                this.MeshIndices.CopyTo(intBufferForSort);
                this.MeshColors.CopyTo(colorBufferForSort);

                // Sort the array and consequently, copy is back in the list.
                if (this.PixelsPerInstance == 3)
                {
                    QuickSortInArray3(stackForSort, intBufferForSort, colorBufferForSort, count);
                }
                else
                {
                    Cyrotor.Diagnostics.Assert(this.PixelsPerInstance == 4);
                    QuickSortInArray4(stackForSort, intBufferForSort, colorBufferForSort, count);
                } // End - if.
                for (int index = 0; index < count; index++)
                {
                    this.MeshIndices[index] = intBufferForSort[index];
                }
                // Copies back count times PixelsPerInstance colors, not count.
                for (int index = 0; index < this.MeshColors.Count; index++)
                {
                    this.MeshColors[index] = colorBufferForSort[index];
                }

                // Runs are built from the sorted buffer, which now matches MeshIndices element for
                // element, as BuildPerTypeIndices asserts.
                BuildPerTypeIndices(intBufferForSort, count);
                bufferForSortlocked = false;

                Cyrotor.Diagnostics.Assert(CheckSorted());
            } // End - if.
        }
        else
        {
            // If should build the per type indices.
            if (buildPerTypeIndice && (this.MeshIndices.Count > 0))
            {
                // Lock buffer.
                bufferForSortlocked = true;

                // This copy only feeds BuildPerTypeIndices, which cross-checks it against the
                // list.
                this.MeshIndices.CopyTo(intBufferForSort);
                BuildPerTypeIndices(intBufferForSort, this.MeshIndices.Count);

                bufferForSortlocked = false;
            } // End - if.
        } // End - else.

        this.hasPerTypeIndices = (buildPerTypeIndice ? true : sort);
        this.closed = true;
    }

    /// <summary>
    /// Scans the indices once. Whenever the value changes, it ends the previous run by adding its
    /// end position and starts a new pair with the new value, and the last run ends at
    /// MeshIndices.Count. Example: [2, 2, 5, 7, 7, 7] gives [2, 2, 5, 3, 7, 6]. -1 marks that there
    /// is no previous run, so no mesh index may be -1, and an empty list gives no pairs.
    /// </summary>
    private void BuildPerTypeIndices(int[] meshIndicesAsAnArray, int meshIndexCount)
    {
        Cyrotor.Diagnostics.Assert(this.PerTypeIndices.Count == 0);
        Cyrotor.Diagnostics.Assert(meshIndexCount == this.MeshIndices.Count);
        if (meshIndexCount > 0)
        {
            int meshIndexLast = -1;
            for (int index = 0; index < meshIndexCount; index++)
            {
                int meshIndex = meshIndicesAsAnArray[index];
                Cyrotor.Diagnostics.Assert(meshIndex == this.MeshIndices[index]);
                Cyrotor.Diagnostics.Assert(meshIndex != -1);
                if (meshIndexLast != meshIndex)
                {
                    if (meshIndexLast != -1)
                    {
                        // An odd count means a pair is still waiting for its end position; adding
                        // it makes the count even again.
                        Cyrotor.Diagnostics.Assert((this.PerTypeIndices.Count % 2) == 1);
                        this.PerTypeIndices.Add(index);
                        Cyrotor.Diagnostics.Assert((this.PerTypeIndices.Count % 2) == 0);
                    } // End - if.
                    this.PerTypeIndices.Add(meshIndex);
                    Cyrotor.Diagnostics.Assert((this.PerTypeIndices.Count % 2) == 1);
                } // End - if.
                meshIndexLast = meshIndex;
            } // End - for.
            Cyrotor.Diagnostics.Assert((this.PerTypeIndices.Count % 2) == 1);
            this.PerTypeIndices.Add(this.MeshIndices.Count);
            Cyrotor.Diagnostics.Assert((this.PerTypeIndices.Count % 2) == 0);
        } // End - if.
        Cyrotor.Diagnostics.Assert(CheckPerTypeIndicesCorrectness());
    }

    /// <summary>
    /// Walks the pairs and asserts that every entry in each run equals its mesh index. It always
    /// returns true so that it can sit inside Diagnostics.Assert.
    /// </summary>
    private bool CheckPerTypeIndicesCorrectness()
    {
        Cyrotor.Diagnostics.Assert((this.PerTypeIndices.Count % 2) == 0);
        int rangeStart = 0;
        for (int pairIndex = 0; ((pairIndex * 2) < this.PerTypeIndices.Count); pairIndex++)
        {
            int meshIndex = this.PerTypeIndices[pairIndex * 2];
            int rangeEnd = this.PerTypeIndices[(pairIndex * 2) + 1];
            {
                for (int index = rangeStart; index < rangeEnd; index++)
                {
                    Cyrotor.Diagnostics.Assert(this.MeshIndices[index] == meshIndex);
                } // End - for.
            }
            rangeStart = rangeEnd;
        } // End - for.
        return (true);
    }

    /// <summary>
    /// Asserts that each neighbouring pair is non-decreasing, and returns true for the same use
    /// inside an assert.
    /// </summary>
    private bool CheckSorted()
    {
        for (int index = 0; (index + 1) < this.MeshIndices.Count; index++)
        {
            int meshIndex0 = this.MeshIndices[index];
            int meshIndex1 = this.MeshIndices[index + 1];
            Cyrotor.Diagnostics.Assert(meshIndex0 <= meshIndex1);
        } // End - for.
        return (true);
    }
}

/// <summary>
/// Base animator: instances form a singly linked chain through NextAnimator, and
/// InstanciedMeshBlock calls the virtual hooks as the chain advances.
/// </summary>
public class InstanciedMeshBlockAnimator
{
    private InstanciedMeshBlockAnimator nextAnimator;

    public InstanciedMeshBlockAnimator()
    {}

    public InstanciedMeshBlockAnimator NextAnimator
    {
        get
        {
            return nextAnimator;
        }
    }

    /// <summary>
    /// A link can be set only once, since the assert requires that there is no next animator yet.
    /// SetAnimator with addAtEnd calls this on the chain's last animator.
    /// </summary>
    public void SetNextAnimator(InstanciedMeshBlockAnimator animator)
    {
        Cyrotor.Diagnostics.Assert(this.nextAnimator == null);
        this.nextAnimator = animator;
    }

    /// <returns>
    /// Next animation Time
    /// </returns>
    public virtual float Animate(InstanciedMeshBlock instanciedMeshBlock, float unityTime)
    {
        // Subclasses must override this, because the base asserts false.
        // InstanciedMeshBlock.Animate compares the returned time with the current time, and a
        // value at or before it ends this animator.
        Cyrotor.Diagnostics.Assert(false);
        return (0);
    }

    /// <summary>
    /// Called when this animator becomes the head, either with SetAnimator's currentTime or with
    /// the predecessor's finishing time from InstanciedMeshBlock.Animate.
    /// </summary>
    public virtual void OnAnimationStart(InstanciedMeshBlock instanciedMeshBlock, float unityTime)
    {
    }

    /// <summary>
    /// Returning true makes InstanciedMeshBlock.Animate return true right after this animator ends;
    /// the base returns false.
    /// </summary>
    public virtual bool OnAnimationEnd(InstanciedMeshBlock instanciedMeshBlock)
    {
        return (false);
    }

    /// <summary>
    /// Called for each animator of a chain that SetAnimator replaces without addAtEnd, including
    /// animators not yet started.
    /// </summary>
    public virtual void OnAnimatorInterrupted(InstanciedMeshBlock instanciedMeshBlock, float unityTime)
    {
    }

	/// <summary>
	/// Called for each animator still in the chain when the block is cleared, which PutBackInPool
	/// also does.
	/// </summary>
	public virtual void OnAnimatorForgotten(InstanciedMeshBlock instanciedMeshBlock)
	{
	}
}
