/*
 * Keeps a single private list of Construction objects that every method reads or edits. The
 * mutating calls (Enqueue, Dequeue, Move and Remove) change the list and then raise
 * CollectionChanged with an Add, Remove or Refresh action. Lookups match either by GUID or by the
 * name of the construction's ConstructibleElement. Within this class only ReadXml calls
 * UpdateConstructionsProgress, so after a dequeue, move or removal the IsInProgress flags stay as
 * they were until a caller refreshes them. Dispose disposes every queued construction; both
 * Dispose and the finalizer then empty the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;


/// <summary>
/// Queue structure for constructions.
/// </summary>
public class ConstructionQueue : IXmlSerializable
{
   #region Fields
   /// <summary>
   /// List of pending constructions.
   /// </summary>
   private readonly List<Construction> pendingConstructions = new List<Construction>();
   #endregion


   #region Constructors
   /// <summary>
   /// Initializes a new instance of the <see cref="ConstructionQueue"/> class.
   /// </summary>
   public ConstructionQueue()
   {
   }
   #endregion


   #region Events
   /// <summary>
   /// Occurs when the queue has changed.
   /// </summary>
   public event CollectionChangeEventHandler CollectionChanged;
   #endregion


   #region IXmlSerializable Members
   /// <summary>
   /// Deserializes this instance using the specified <see cref="XmlReader"/>.
   /// </summary>
   /// <param name="reader">Source XML stream.</param>
   public virtual void ReadXml(XmlReader reader)
   {
      // Gets the count attribute.
      int count = reader.GetAttribute<int>("Count");

      // Loading
      reader.ReadStartElement();

      // Reads pending constructions.
      for (int i = 0; i < count; i++)
      {
         // An element that reads back as null is skipped, so the loaded queue can hold fewer items
         // than the Count attribute states.
         Construction constructionInQueue = reader.ReadElementSerializable<Construction>();
         if ((object)constructionInQueue != null)
         {
            // Loading goes through Enqueue, so each restored item raises an Add event on
            // CollectionChanged, just as a live addition does.
            this.Enqueue(constructionInQueue);
         }
      }

      // Updates the constructions queue.
      this.UpdateConstructionsProgress();
   }

   /// <summary>
   /// Serializes this instance using the specified XmlWriter.
   /// </summary>
   /// <param name="writer">Destination XML stream.</param>
   public virtual void WriteXml(XmlWriter writer)
   {
      // Sets the count attribute.
      writer.WriteAttributeString("Count", this.pendingConstructions.Count);

      // Saving
      for (int i = 0; i < this.pendingConstructions.Count; i++)
      {
         // WriteElementSerializable takes its argument by ref, so each construction is first
         // copied into a local variable of the interface type.
         IXmlSerializable pendingConstruction = this.pendingConstructions[i];
         writer.WriteElementSerializable(ref pendingConstruction);
      }
   }
   #endregion


   #region Destructors
   /// <summary>
   /// Finals this instance.
   /// </summary>
   ~ConstructionQueue()
   {
      // Do not re-create Dispose clean-up code here.
      this.Dispose(false);
   }
   #endregion


   #region Properties
   /// <summary>
   /// Gets the number of constructions in this <see cref="ConstructionQueue"/>.
   /// </summary>
   /// <value>The count.</value>
   public int Length
   {
      // Reads the list's live count, so it is 0 for an empty queue and shrinks as soon as an item
      // is dequeued or removed.
      get { return this.pendingConstructions.Count; }
   }

   /// <summary>
   /// Gets the list of pending constructions.
   /// </summary>
   /// <value>The pending constructions.</value>
   public ReadOnlyCollection<Construction> PendingConstructions
   {
      get
      {
         // AsReadOnly wraps the live list rather than copying it, so callers see later changes but
         // cannot add, remove or reorder items; the constructions themselves can still be changed.
         return this.pendingConstructions.AsReadOnly();
      }
   }
   #endregion


   #region Methods
   /// <summary>
   /// Determines whether a construction is in queue or not.
   /// </summary>
   /// <param name="construction">Construction to seek in queue</param>
   /// <returns><c>true</c> if the construction has been found; otherwise, <c>false</c>.</returns>
   /// <exception cref="System.ArgumentNullException"><paramref name="construction"/> is <c>Null</c>.</exception>
   public bool Contains(Construction construction)
   {
      if (construction == null)
      {
         throw new ArgumentNullException("construction", "The construction must be a valid non null argument.");
      }
      // Matches by GUID rather than by reference, so a different instance that carries the same
      // GUID counts as present.
      return this.pendingConstructions.Exists((pendingConstruction) => pendingConstruction.GUID == construction.GUID);
   }

   /// <summary>
   /// Determines whether a construction matches the specified <see cref="Predicate"/>.
   /// </summary>
   /// <param name="predicate">Predicate to use for searching.</param>
   /// <returns><c>true</c> if the construction has been found; otherwise, <c>false</c>.</returns>
   /// <exception cref="System.ArgumentNullException"><paramref name="predicate"/> is <c>Null</c>.</exception>
   public bool Exists(Predicate<Construction> predicate)
   {
      if (predicate == null)
      {
         throw new ArgumentNullException("predicate", "The predicate must be a valid non null argument.");
      }
      // Runs the same search as Contains(Func) below, but takes a Predicate instead and uses
      // List.Exists rather than LINQ.
      return this.pendingConstructions.Exists(predicate);
   }

   /// <summary>
   /// Determines whether a constructible element is in queue or not.
   /// </summary>
   /// <param name="constructibleElement">Element to seek in queue.</param>
   /// <returns><c>true</c> if the element has been found; otherwise, <c>false</c>.</returns>
   /// <exception cref="System.ArgumentNullException"><paramref name="constructibleElement"/> is <c>Null</c>.</exception>
   public bool Contains(ConstructibleElement constructibleElement)
   {
      if (constructibleElement == null)
      {
        throw new ArgumentNullException("constructibleElement", "The constructible element must be a valid non null argument.");
      }

      // Matches by element name only, so it returns true if any queued construction builds that
      // element, however many times it appears.
      return this.pendingConstructions.Any(construction =>
        construction.ConstructibleElement.Name == constructibleElement.Name
      );
   }

  /// <summary>
  /// Determines whether a construction in the queue satisfies the specified condition.
  /// </summary>
  /// <param name="predicate">Predicate to use for searching.</param>
  /// <returns><c>true</c> if the construction has been found; otherwise, <c>false</c>.</returns>
  public bool Contains(Func<Construction, bool> predicate)
  {
    if (predicate == null)
    {
      throw new ArgumentNullException("predicate");
    }

    // Any stops at the first construction that satisfies the condition and returns false for an
    // empty queue.
    return this.pendingConstructions.Any(predicate);
  }

   /// <summary>
   /// Dequeues the first element of an instance of <see cref="ConstructionQueue"/>.
   /// </summary>
   /// <returns>Dequeued construction</returns>
   /// <remarks>If the length of this <see cref="ConstructionQueue"/> is <c>0</c>, that function will return <c>null</c>.</remarks>
   public Construction Dequeue()
   {
      // An empty queue returns null instead of throwing, so callers must check the result.
      if (this.pendingConstructions.Count == 0)
      {
         return null;
      }

      Construction firstConstruction = this.pendingConstructions[0];
      this.pendingConstructions.RemoveAt(0);

      // The event fires after the removal, so handlers already see the shortened list;
      // IsInProgress on the new head is not updated here.
      this.OnCollectionChanged(CollectionChangeAction.Remove, firstConstruction);

      return firstConstruction;
   }

   /// <summary>
   /// Releases all resources used by this instance.
   /// </summary>
   public void Dispose()
   {
      // Do not change this code. Put clean-up code in Dispose(bool disposing) below.
      this.Dispose(true);
   }

   /// <summary>
   /// Adds a construction  to queue.
   /// </summary>
   /// <param name="construction">Construction to enqueue.</param>
   /// <exception cref="System.ArgumentNullException"><paramref name="construction"/> is <c>Null</c>.</exception>
   public void Enqueue(Construction construction)
   {
      if (construction == null)
      {
         throw new ArgumentNullException("construction", "The construction must be a valid non null argument.");
      }

      // No duplicate check is made, so a construction whose GUID is already queued is appended
      // again.
      this.pendingConstructions.Add(construction);

      this.OnCollectionChanged(CollectionChangeAction.Add, construction);
   }

   /// <summary>
   /// Gets the construction of specified constructible element.
   /// </summary>
   /// <param name="constructibleElement">The constructible element.</param>
   /// <returns>Construction.</returns>
   public Construction Get(ConstructibleElement constructibleElement)
   {
      if (constructibleElement == null)
      {
         throw new ArgumentNullException("constructibleElement");
      }

      // Returns the earliest queued construction whose element has this name, or null if there is
      // none.
      return this.pendingConstructions.FirstOrDefault((pendingConstruction) => pendingConstruction.ConstructibleElement.Name == constructibleElement.Name);
   }

   /// <summary>
   /// Moves the specified construction.
   /// </summary>
   /// <param name="construction">Construction to move.</param>
   /// <param name="destinationIndex">The destination index.</param>
   public void Move(Construction construction, int destinationIndex)
   {
      if (construction == null)
      {
         throw new ArgumentNullException("construction");
      }
      // A construction whose GUID equals GameEntityGUID.Zero is rejected before any lookup,
      // because matching below is done by GUID.
      if (construction.GUID == GameEntityGUID.Zero)
      {
         throw new ArgumentNullException("construction");
      }
      // The index is checked against the count before removal, so the last valid index appends the
      // item. For example, with [A,B,C] and Move(A,2), removing A gives [B,C] and inserting at 2
      // gives [B,C,A].
      if (destinationIndex < 0 || destinationIndex >= this.pendingConstructions.Count)
      {
         throw new ArgumentOutOfRangeException("destinationIndex", "to index must be a valid index.");
      }

      // If no queued item has this GUID, FindIndex returns -1 and RemoveAt throws
      // ArgumentOutOfRangeException. The passed instance, not the one found, is what gets
      // inserted.
      int constructionPosition = this.pendingConstructions.FindIndex(pendingConstruction => pendingConstruction.GUID == construction.GUID);
      this.pendingConstructions.RemoveAt(constructionPosition);
      this.pendingConstructions.Insert(destinationIndex, construction);

      // A reorder is reported as Refresh rather than as a Remove and an Add, so handlers get a
      // single notification for the move.
      this.OnCollectionChanged(CollectionChangeAction.Refresh, construction);
   }

   /// <summary>
   /// Peeks first construction of this <see cref="ConstructionQueue"/>.
   /// </summary>
   /// <returns>Peeked Construction</returns>
   /// <remarks>If the count of this <see cref="ConstructionQueue"/> is <c>0</c>, that function will return <c>null</c>.</remarks>
   public Construction Peek()
   {
      if (this.pendingConstructions.Count == 0)
      {
         return null;
      }

      return this.pendingConstructions[0];
   }

   /// <summary>
   /// Peeks the construction at the specified index.
   /// </summary>
   /// <param name="index">The index.</param>
   /// <returns>Construction at the specified index</returns>
   /// <exception cref="IndexOutOfRangeException">Thrown if <paramref name="index"/> is out of range of this <see cref="ConstructionQueue.PendingConstructions"/>.</exception>
   public Construction PeekAt(int index)
   {
      // Unlike Move, an out-of-range index here throws IndexOutOfRangeException; index 0 returns
      // the same item as Peek.
      if (index < 0 || index >= this.pendingConstructions.Count)
      {
         throw new IndexOutOfRangeException("Pending construction index is out of range.");
      }

      return this.pendingConstructions[index];
   }

   /// <summary>
   /// Removes the specified construction.
   /// </summary>
   /// <param name="construction">Construction to remove.</param>
   /// <exception cref="System.ArgumentNullException"><paramref name="construction"/> is <c>Null</c>.</exception>
   public void Remove(Construction construction)
   {
      if (construction == null)
      {
         throw new ArgumentNullException("construction");
      }

      for (int index = 0; index < this.pendingConstructions.Count; index++)
      {
         // Only the first construction with a matching GUID is removed, because the loop breaks
         // right after it.
         if (this.pendingConstructions[index].GUID == construction.GUID)
         {
            this.pendingConstructions.RemoveAt(index);

            // The event carries the instance passed in, which may differ from the removed list
            // entry that had the same GUID. If nothing matches, no event is raised.
            this.OnCollectionChanged(CollectionChangeAction.Remove, construction);

            break;
         }
      }
   }

   /// <summary>
   /// Updates the constructions queue progress.
   /// </summary>
   /// <remarks>
   /// Only the first construction of the queue is flagged as in progress.
   /// </remarks>
   public void UpdateConstructionsProgress()
   {
      for (int index = 0; index < this.pendingConstructions.Count; index++)
      {
         // For example, with [A,B,C], A is flagged in progress and B and C are cleared. An empty
         // queue leaves every flag unchanged.
         this.pendingConstructions[index].IsInProgress = index == 0;
      }
   }
   #endregion


   #region Methods
   /// <summary>
   /// Releases unmanaged and - optionally - managed resources.
   /// </summary>
   /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources. </param>
   protected virtual void Dispose(bool disposing)
   {
      // Dispose the constructions in the queue
      if (disposing)
      {
      for (int index = 0; index < this.pendingConstructions.Count; index++)
      {
        // The queue disposes the constructions it holds, so a construction still referenced
        // elsewhere is disposed along with the queue. This does not run from the finalizer path.
        this.pendingConstructions[index].Dispose();
      }
      }

      // Clear the queue
      this.pendingConstructions.Clear();
   }

   /// <summary>
   /// Called when [collection changed].
   /// </summary>
   /// <param name="action">Action that was triggered.</param>
   /// <param name="element">Modified element.</param>
   private void OnCollectionChanged(CollectionChangeAction action, object element)
   {
      // Each change reaches the handlers synchronously, one event per change; when no handler is
      // attached, no event arguments are created.
      if (this.CollectionChanged != null)
      {
         this.CollectionChanged(this, new CollectionChangeEventArgs(action, element));
      }
   }
   #endregion
}
