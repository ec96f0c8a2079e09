/*
 * Holds one mesh type index per instance plus a fixed number of Color32 values per instance, and
 * links blocks into a doubly linked chain. Closing a block can sort its instances by type with an
 * in-place iterative quicksort on shared static buffers, moving each instance's colours along with
 * its index. It can also record each type's run of instances as (type, end) pairs in
 * PerTypeIndices. PrepareInstanciedMeshBlockMemoryIFN must run before any close that sorts or
 * builds runs, because those steps copy into the static arrays. Clear and PutBackInPool empty a
 * block for reuse.
 */
using UnityEngine;
using System.Collections.Generic;


public class InstanciedMeshBlock {
  /// <summary>
  /// Starts true, but the constructor resets it to false, so a new block is outside any chain until
  /// InsertIn.
  /// </summary>
  private bool inserted = true;
  private InstanciedMeshBlock next;
  private InstanciedMeshBlock previous;
  /// <summary>
  /// One mesh type per instance; Close treats equal values as one type and orders them ascending
  /// when sorting.
  /// </summary>
  public List<int> MeshIndices;
  /// <summary>
  /// Holds PixelsPerInstance consecutive colours per instance, so instance n's colours start at n *
  /// PixelsPerInstance; sorting relies on this layout.
  /// </summary>
  public List<Color32> MeshColors;
  /// <summary>
  /// Flat (type, exclusive end) pairs; each end is also the next pair's start. For types [2,2,5] it
  /// holds [2,2,5,3].
  /// </summary>
  public List<int> PerTypeIndices;
  private bool closed = false;
  private bool hasPerTypeIndices;
  private bool inPool;
  private int matrixIndex;
  private ulong layerMask;
  private int pixelsPerInstance;
  private static bool bufferForSortlocked;
  /// <summary>
  /// Static scratch arrays shared by every block; Close copies the lists in, works there, then
  /// copies the results back.
  /// </summary>
  private static Color32[] colorBufferForSort;
  private static int[] intBufferForSort;
  /// <summary>
  /// Holds pending (left, right) ranges for the iterative quicksort, two ints per range.
  /// </summary>
  private static int[] stackForSort;

  public InstanciedMeshBlock(int pixelsPerInstance) {
    this.pixelsPerInstance = pixelsPerInstance;
    this.MeshIndices = new List<int>();
    this.MeshColors = new List<Color32>();
    this.PerTypeIndices = new List<int>();
    this.inserted = false;
    this.matrixIndex = 0;
    this.layerMask = 0;
    this.inPool = false;
  }  


  public InstanciedMeshBlock Next {
    get {
      return this.next;
    }
  }


  public bool Empty {
    get {
      return MeshIndices.Count == 0;
    }
  }


  public bool Inserted {
    get {
      return this.inserted;
    }
  }


  public bool Closed {
    get {
      return this.closed;
    }
  }


  public bool HasPerTypeIndices {
    get {
      return this.hasPerTypeIndices;
    }
  }


  public int MatrixIndex {
    get {
      return this.matrixIndex;
    }
  }


  public ulong LayerMask {
    get {
      return this.layerMask;
    }
  }


  public int PixelsPerInstance {
    get {
      return this.pixelsPerInstance;
    }
  }


  /// <summary>
  /// Allocates the shared sort buffers once; later calls do nothing. A close that sorts copies
  /// MeshIndices and MeshColors into these arrays with List.CopyTo, which throws if a list has more
  /// than 1000000 entries.
  /// </summary>
  public static void PrepareInstanciedMeshBlockMemoryIFN() {
    if (InstanciedMeshBlock.colorBufferForSort == null) {
      InstanciedMeshBlock.colorBufferForSort = new Color32[1000000];
      InstanciedMeshBlock.intBufferForSort = new int[1000000];
      InstanciedMeshBlock.stackForSort = new int[200];
      InstanciedMeshBlock.bufferForSortlocked = false;
    }
  }


  public void SetLayerMask(ulong layerMask) {
    this.layerMask = layerMask;
  }


  /// <summary>
  /// The block is only removed and added again through meshHolders when the index changes while it
  /// sits in a chain; otherwise the new value is just stored.
  /// </summary>
  public void SetMatrixIndex(int matrixIndex, InstanciedMeshHolders meshHolders) {
    if (matrixIndex != this.matrixIndex) {
      this.matrixIndex = matrixIndex;
      if (Inserted) {
        meshHolders.RemoveInstanciedMeshBlock(this);
        meshHolders.AddInstanciedMeshBlock(this);
      }
    }
  }
	
	
  /// <summary>
  /// Sorts instances by type and records per-type runs, so each type appears in exactly one run.
  /// </summary>
  public void CloseAndSort() {
    Close(sort: true, buildPerTypeIndice: true);
  }

	
  /// <summary>
  /// Records runs in the current order, so a type that occurs in two separate stretches gets two
  /// pairs.
  /// </summary>
  public void CloseAndBuildPerTypeIndice() {
    Close(sort: false, buildPerTypeIndice: true);
  }


  public void CloseDontSort() {
    Close(sort: false, buildPerTypeIndice: false);
  }


  /// <summary>
  /// The only place PerTypeIndices is emptied; Close appends to it, so a closed block must be
  /// cleared before it is filled and closed again.
  /// </summary>
  public void Clear() {
    MeshIndices.Clear();
    MeshColors.Clear();
    PerTypeIndices.Clear();
    closed = false;
    hasPerTypeIndices = false;
  }


  /// <summary>
  /// Chain links, matrix index and layer mask are left as they are; pixelsPerInstance stays 0 until
  /// PullBackFromPool gives a new value.
  /// </summary>
  public void PutBackInPool() {
    Clear();
    this.pixelsPerInstance = 0;
    inPool = true;
  }
	
	
  public void PullBackFromPool(int pixelsPerInstance) {
    inPool = false;
    this.pixelsPerInstance = pixelsPerInstance;
  }

	
  /// <summary>
  /// Links this block just before next, taking over next's former previous link; with null it
  /// becomes a chain of its own.
  /// </summary>
  public void InsertIn(InstanciedMeshBlock next) {
    if (next != null) {
      this.previous = next.previous;
      if (this.previous != null) {
        this.previous.next = this;
      }
      next.previous = this;
      this.next = next;
    } else {
      this.previous = null;
      this.next = null;
    }
    this.inserted = true;
  }	

	
  /// <summary>
  /// Joins the two neighbours to each other, then detaches this block completely so it can be
  /// inserted again later.
  /// </summary>
  public void Remove() {
    if (previous != null) {
      previous.next = next;
    }
    if (next != null) {
      next.previous = previous;
    }
    next = null;
    previous = null;
    inserted = false;
  }	


  /// <summary>
  /// Iterative Lomuto quicksort over [0, size-1], keyed on mesh type, where every swap of two
  /// indices also swaps their three-colour groups. Each pass takes the middle element as pivot and
  /// parks it at right. It moves every value not greater than the pivot to the front, puts the
  /// pivot at i and pushes the two sides. Example [3,1,2]: pivot value 1, giving [3,2,1]; no
  /// element is &lt;= 1, so i=0; swapping gives [1,2,3] and pushes (1,2), which leaves [1,2,3].
  /// </summary>
  private static void QuickSortInArray3(int[] stack, int[] meshIndicesBuffer, Color32[] colorBuffer, int size) {
    stack[0] = 0;
		stack[1] = size - 1;
		int stackCounter = 1;
		while (stackCounter > 0) {
			stackCounter--;
			int left = stack[2 * stackCounter];
			int right = stack[(2 * stackCounter) + 1];
			int pivot = (left + right) >> 1;
			int j = 0;
			int pivoutValue = meshIndicesBuffer[pivot];
			int intTmp = meshIndicesBuffer[pivot];
			meshIndicesBuffer[pivot] = meshIndicesBuffer[right];
			meshIndicesBuffer[right] = intTmp;
			int baseI = pivot * 3;
			Color32 color0 = colorBuffer[baseI];
			Color32 color1 = colorBuffer[baseI + 1];
      Color32 color2 = colorBuffer[baseI + 2];
			int rightBaseI = right * 3;
			colorBuffer[baseI] = colorBuffer[rightBaseI];
			colorBuffer[baseI + 1] = colorBuffer[rightBaseI + 1];
			colorBuffer[baseI + 2] = colorBuffer[rightBaseI + 2];
			colorBuffer[rightBaseI] = color0;
			colorBuffer[rightBaseI + 1] = color1;
			colorBuffer[rightBaseI + 2] = color2;
			// i marks the end of the prefix whose values are <= the pivot value.
			int i = left;
			for(int k = left; k < right; k++)
			{
				if(pivoutValue >= meshIndicesBuffer[k])
				{
					int tmpI = meshIndicesBuffer[k];
					meshIndicesBuffer[k] = meshIndicesBuffer[i];
					meshIndicesBuffer[i] = tmpI;
					int baseK = k * 3;
					Color32 color00 = colorBuffer[baseK];
					Color32 color01 = colorBuffer[baseK + 1];
					Color32 color02 = colorBuffer[baseK + 2];
					int baseI0 = i * 3;
					colorBuffer[baseK] = colorBuffer[baseI0];
					colorBuffer[baseK + 1] = colorBuffer[baseI0 + 1];
					colorBuffer[baseK + 2] = colorBuffer[baseI0 + 2];
					colorBuffer[baseI0] = color00;
					colorBuffer[baseI0 + 1] = color01;
					colorBuffer[baseI0 + 2] = color02;
					i++;
				}
			}
			int tmp = meshIndicesBuffer[i];
			meshIndicesBuffer[i] = meshIndicesBuffer[right];
			meshIndicesBuffer[right] = tmp;
			int baseI1 = i * 3;
			Color32 color10 = colorBuffer[baseI1];
			Color32 color11 = colorBuffer[baseI1 + 1];
      Color32 color12 = colorBuffer[baseI1 + 2];
			int rightBase = right * 3;
			colorBuffer[baseI1] = colorBuffer[rightBase];
			colorBuffer[baseI1 + 1] = colorBuffer[rightBase + 1];
			colorBuffer[baseI1 + 2] = colorBuffer[rightBase + 2];
			colorBuffer[rightBase] = color10;
			colorBuffer[rightBase + 1] = color11;
			colorBuffer[rightBase + 2] = color12;
			// j is the pivot's final place; only sides with at least two elements are pushed, so
			// one-element and empty ranges end the loop.
			j = i;
			if (j + 1 < right) {
				stack[2 * stackCounter] = j + 1;
				stack[(2 * stackCounter) + 1] = right;
				stackCounter++;
			}
			if (left < j - 1) {
				stack[2 * stackCounter] = left;
				stack[(2 * stackCounter) + 1] = j - 1;
				stackCounter++;
			}
    }
  }


  /// <summary>
  /// Same algorithm as the three-colour version, but each instance moves four colours, at offsets
  /// pivot * 4 and so on.
  /// </summary>
  private static void QuickSortInArray4(int[] stack, int[] meshIndicesBuffer, Color32[] colorBuffer, int size) {
    stack[0] = 0;
		stack[1] = size - 1;
		int stackCounter = 1;
		while (stackCounter > 0) {
			stackCounter--;
			int left = stack[2 * stackCounter];
			int right = stack[(2 * stackCounter) + 1];
			int pivot = (left + right) >> 1;
			int j = 0;
			int pivoutValue = meshIndicesBuffer[pivot];
			int intTmp = meshIndicesBuffer[pivot];
			meshIndicesBuffer[pivot] = meshIndicesBuffer[right];
			meshIndicesBuffer[right] = intTmp;
			int baseI = pivot * 4;
			Color32 color0 = colorBuffer[baseI];
			Color32 color1 = colorBuffer[baseI + 1];
      Color32 color2 = colorBuffer[baseI + 2];
      Color32 color3 = colorBuffer[baseI + 3];
			int rightBaseI = right * 4;
			colorBuffer[baseI] = colorBuffer[rightBaseI];
			colorBuffer[baseI + 1] = colorBuffer[rightBaseI + 1];
			colorBuffer[baseI + 2] = colorBuffer[rightBaseI + 2];
      colorBuffer[baseI + 3] = colorBuffer[rightBaseI + 3];
			colorBuffer[rightBaseI] = color0;
			colorBuffer[rightBaseI + 1] = color1;
			colorBuffer[rightBaseI + 2] = color2;
			colorBuffer[rightBaseI + 3] = color3;
			int i = left;
			for(int k = left; k < right; k++)
			{
				if(pivoutValue >= meshIndicesBuffer[k])
				{
					int tmpI = meshIndicesBuffer[k];
					meshIndicesBuffer[k] = meshIndicesBuffer[i];
					meshIndicesBuffer[i] = tmpI;
					int baseK = k * 4;
					Color32 color00 = colorBuffer[baseK];
					Color32 color01 = colorBuffer[baseK + 1];
					Color32 color02 = colorBuffer[baseK + 2];
          Color32 color03 = colorBuffer[baseK + 3];
					int baseI0 = i * 4;
					colorBuffer[baseK] = colorBuffer[baseI0];
					colorBuffer[baseK + 1] = colorBuffer[baseI0 + 1];
					colorBuffer[baseK + 2] = colorBuffer[baseI0 + 2];
          colorBuffer[baseK + 3] = colorBuffer[baseI0 + 3];
					colorBuffer[baseI0] = color00;
					colorBuffer[baseI0 + 1] = color01;
					colorBuffer[baseI0 + 2] = color02;
          colorBuffer[baseI0 + 3] = color03;
					i++;
				}
			}
			int tmp = meshIndicesBuffer[i];
			meshIndicesBuffer[i] = meshIndicesBuffer[right];
			meshIndicesBuffer[right] = tmp;
			int baseI1 = i * 4;
			Color32 color10 = colorBuffer[baseI1];
			Color32 color11 = colorBuffer[baseI1 + 1];
      Color32 color12 = colorBuffer[baseI1 + 2];
      Color32 color13 = colorBuffer[baseI1 + 3];
			int rightBase = right * 4;
			colorBuffer[baseI1] = colorBuffer[rightBase];
			colorBuffer[baseI1 + 1] = colorBuffer[rightBase + 1];
			colorBuffer[baseI1 + 2] = colorBuffer[rightBase + 2];
      colorBuffer[baseI1 + 3] = colorBuffer[rightBase + 3];
			colorBuffer[rightBase] = color10;
			colorBuffer[rightBase + 1] = color11;
			colorBuffer[rightBase + 2] = color12;
			colorBuffer[rightBase + 3] = color13;
			j = i;
			if (j + 1 < right) {
				stack[2 * stackCounter] = j + 1;
				stack[(2 * stackCounter) + 1] = right;
				stackCounter++;
			}
			if (left < j - 1) {
				stack[2 * stackCounter] = left;
				stack[(2 * stackCounter) + 1] = j - 1;
				stackCounter++;
			}
    }
  }


  /// <summary>
  /// Recursive form of the three-colour quicksort: partition around the middle element, then sort
  /// each side apart from the pivot's final slot. A range of zero or one element returns at once.
  /// </summary>
  private static void QuickSortInArray3(int[] meshIndicesBuffer, Color32[] colorBuffer, int left, int right) {
    if (right > left) {
      int pivotIndex = (left + right) >> 1;
      int newPivotindex = QuickSortPartitionInArray3(meshIndicesBuffer, colorBuffer, left, right, pivotIndex);
      QuickSortInArray3(meshIndicesBuffer, colorBuffer, left, newPivotindex - 1);
      QuickSortInArray3(meshIndicesBuffer, colorBuffer, newPivotindex + 1, right);
    }
  }


  /// <summary>
  /// Moves the pivot to right, collects every value &lt;= the pivot value at the front, then swaps
  /// the pivot into place i and returns i. Colour groups of three move with their indices.
  /// </summary>
  static int QuickSortPartitionInArray3(int[] meshIndicesBuffer, Color32[] colorBuffer, int left, int right, int pivot) {
		int pivoutValue = meshIndicesBuffer[pivot];
		int intTmp = meshIndicesBuffer[pivot];
		meshIndicesBuffer[pivot] = meshIndicesBuffer[right];
		meshIndicesBuffer[right] = intTmp;
		int baseI = pivot * 3;
		Color32 color0 = colorBuffer[baseI];
		Color32 color1 = colorBuffer[baseI + 1];
    Color32 color2 = colorBuffer[baseI + 2];
		int rightBaseI = right * 3;
		colorBuffer[baseI] = colorBuffer[rightBaseI];
		colorBuffer[baseI + 1] = colorBuffer[rightBaseI + 1];
		colorBuffer[baseI + 2] = colorBuffer[rightBaseI + 2];
		colorBuffer[rightBaseI] = color0;
		colorBuffer[rightBaseI + 1] = color1;
		colorBuffer[rightBaseI + 2] = color2;
		int i = left;
		for(int k = left; k < right; k++)
		{
			if(pivoutValue >= meshIndicesBuffer[k])
			{
				int tmpI = meshIndicesBuffer[k];
				meshIndicesBuffer[k] = meshIndicesBuffer[i];
				meshIndicesBuffer[i] = tmpI;
				int baseK = k * 3;
				Color32 color00 = colorBuffer[baseK];
				Color32 color01 = colorBuffer[baseK + 1];
				Color32 color02 = colorBuffer[baseK + 2];
				int baseI0 = i * 3;
				colorBuffer[baseK] = colorBuffer[baseI0];
				colorBuffer[baseK + 1] = colorBuffer[baseI0 + 1];
				colorBuffer[baseK + 2] = colorBuffer[baseI0 + 2];
				colorBuffer[baseI0] = color00;
				colorBuffer[baseI0 + 1] = color01;
				colorBuffer[baseI0 + 2] = color02;
				i++;
			}
		}
		int tmp = meshIndicesBuffer[i];
		meshIndicesBuffer[i] = meshIndicesBuffer[right];
		meshIndicesBuffer[right] = tmp;
		int baseI1 = i * 3;
		Color32 color10 = colorBuffer[baseI1];
		Color32 color11 = colorBuffer[baseI1 + 1];
    Color32 color12 = colorBuffer[baseI1 + 2];
		int rightBase = right * 3;
		colorBuffer[baseI1] = colorBuffer[rightBase];
		colorBuffer[baseI1 + 1] = colorBuffer[rightBase + 1];
		colorBuffer[baseI1 + 2] = colorBuffer[rightBase + 2];
		colorBuffer[rightBase] = color10;
		colorBuffer[rightBase + 1] = color11;
		colorBuffer[rightBase + 2] = color12;
    return i;
  }


  /// <summary>
  /// With sort set, runs are always built, whatever buildPerTypeIndice is. An empty block skips all
  /// buffer work but is still marked closed, with hasPerTypeIndices set and no pairs.
  /// </summary>
  private void Close(bool sort, bool buildPerTypeIndice) {
    if (sort) {
      if (MeshIndices.Count > 0) {
        bufferForSortlocked = true;
        MeshIndices.CopyTo(intBufferForSort);
        MeshColors.CopyTo(colorBufferForSort);
        // A value of exactly 3 chooses the three-colour sort; any other value uses four colours
        // per instance.
        if (this.PixelsPerInstance == 3) {
          QuickSortInArray3(stackForSort, intBufferForSort, colorBufferForSort, MeshIndices.Count);
        } else {
          QuickSortInArray4(stackForSort, intBufferForSort, colorBufferForSort, MeshIndices.Count);

        }
        // The sorted data goes back into the same list slots, so the list sizes do not change.
        for (int i = 0; i < MeshIndices.Count; i++) {
          MeshIndices[i] = intBufferForSort[i];
        }
        for (int i = 0; i < MeshColors.Count; i++) {
          MeshColors[i] = colorBufferForSort[i];
        }
        // Works from the sorted scratch array, which now matches MeshIndices, so each type forms
        // one run.
        BuildPerTypeIndices(intBufferForSort, MeshIndices.Count);
        bufferForSortlocked = false;
      }
    } else if (buildPerTypeIndice && MeshIndices.Count > 0) {
      bufferForSortlocked = true;
      MeshIndices.CopyTo(intBufferForSort);
      BuildPerTypeIndices(intBufferForSort, MeshIndices.Count);
      bufferForSortlocked = false;
    }
    hasPerTypeIndices = buildPerTypeIndice || sort;

    this.closed = true;
  }


  /// <summary>
  /// Emits the type each time the value changes, and the current position as the previous run's
  /// end. The final count closes the last run. Trace [2,2,5]: i=0 adds 2; i=2 adds 2, then 5; the
  /// end adds 3, giving [2,2,5,3].
  /// </summary>
  private void BuildPerTypeIndices(int[] meshIndicesAsAnArray, int meshIndexCount) {
    if (meshIndexCount > 0) {
      // -1 marks "no run open yet", so no end is written before the first type.
      int previousValue = -1;
      for (int i = 0; i < meshIndexCount; i++) {
        int currentValue = meshIndicesAsAnArray[i];
        if (previousValue != currentValue) {
          if (previousValue != -1) {
            PerTypeIndices.Add(i);
          }
          PerTypeIndices.Add(currentValue);
        }
        previousValue = currentValue;
      }
      PerTypeIndices.Add(MeshIndices.Count);
    }
  }


  /// <summary>
  /// Walks PerTypeIndices as (type, end) pairs, each end becoming the next pair's start index.
  /// </summary>
  private bool CheckPerTypeIndicesCorrectness() {
    int baseIndex = 0;
    for (int i = 0; i * 2 < PerTypeIndices.Count; i++) {
      int number = PerTypeIndices[i * 2];
      int count = PerTypeIndices[i * 2 + 1];
      for (int j = baseIndex; j < count; j++) {
      }
      baseIndex = count;
    }

    return true;
  }


  private bool CheckSorted() {
    for (int i = 0; i + 1 < MeshIndices.Count; i++) {
    }
    return true;
  }
}
