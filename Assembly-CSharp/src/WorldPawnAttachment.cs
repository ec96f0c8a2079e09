/*
 * Moves a spawned attachment object, and named pieces of it, onto transforms of the pawn it was
 * created under, and can switch that pawn's animator controller by class. Start records the
 * original parent, moves this object under the transform named Root found from that parent, and
 * moves each auxiliary's Source transform under its Destination. When the parent has a
 * WorldPawnAnimatorConstraint, Start applies the first ClassController whose AttachmentClass
 * matches. OnDestroy uses the same parent to destroy the moved auxiliaries, since they no longer
 * sit under this object.
 */
using UnityEngine;
using System.Collections;
using Cyrotor;
using Cyrotor.Extensions;


/// <summary>
/// Because of ExecuteInEditMode, Start and OnDestroy also run in the editor, so the reparenting
/// happens there too.
/// </summary>
[ExecuteInEditMode]
public class WorldPawnAttachment : Cyrotor.Unity.Framework.Behaviour
{
  public string Root;

  public WorldPawnAttachment.Auxiliary[] Auxiliaries;

  public WorldPawnAttachment.ClassController[] ClassControllers;

  /// <summary>
  /// The transform this object had before Start reparented it; destination, class and cleanup
  /// lookups all start from it.
  /// </summary>
  private Transform parent;

  public WorldPawnAttachment()
  {
      return;
  }

  protected override IEnumerator Start()
  {
    this.parent = base.transform.parent;
    if (!string.IsNullOrEmpty(this.Root))
    {
      Transform root = this.parent.Search(this.Root);
      if (root != null)
      {
        // Local scale is kept across the reparenting, while position and rotation snap to the new
        // parent's origin.
        Vector3 scale = base.transform.localScale;
        base.transform.parent = root;
        base.transform.localPosition = Vector3.zero;
        base.transform.localRotation = Quaternion.identity;
        base.transform.localScale = scale;
      }
    }
    if (this.Auxiliaries != null && this.Auxiliaries.Length > 0)
    {
      for (int i = 0; i < this.Auxiliaries.Length; i++)
      {
        if (!string.IsNullOrEmpty(this.Auxiliaries[i].Source))
        {
          if (!string.IsNullOrEmpty(this.Auxiliaries[i].Destination))
          {
            Transform sourceTransform = base.transform.Search(this.Auxiliaries[i].Source);
            Transform destinationTransform = this.parent.Search(this.Auxiliaries[i].Destination);
            if (sourceTransform != null && destinationTransform != null)
            {
              // The auxiliary receives the attachment's own local scale, not the scale it had
              // before.
              Vector3 scale = base.transform.localScale;
              sourceTransform.parent = destinationTransform;
              sourceTransform.localPosition = Vector3.zero;
              sourceTransform.localRotation = Quaternion.identity;
              sourceTransform.localScale = scale;
            }
          }
        }
      }
    }
    if (this.ClassControllers != null && this.ClassControllers.Length > 0)
    {
      WorldPawnAnimatorConstraint constraint = this.parent.GetComponent<WorldPawnAnimatorConstraint>();
      if (constraint != null)
      {
          int indexClass = 0;
        for (; indexClass < this.ClassControllers.Length; indexClass++)
        {
            if (!string.IsNullOrEmpty(this.ClassControllers[indexClass].AttachmentClass))
            {
              if (this.ClassControllers[indexClass].Controller != null)
              {
                // The first matching entry wins, and the loop stops there even if the parent has
                // no Animator.
                if (this.ClassControllers[indexClass].AttachmentClass == constraint.AttachmentClass)
                {
                  Animator animator = this.parent.GetComponent<Animator>();
                  if (animator != null)
                  {
                    animator.runtimeAnimatorController = this.ClassControllers[indexClass].Controller;
                    MecanimEventEmitter mecanimEventEmitter = this.parent.GetComponent<MecanimEventEmitter>();
                    if (mecanimEventEmitter != null)
                    {
                      // Keeps the event emitter on the same controller that the Animator now runs.
                      mecanimEventEmitter.AnimatorController = animator.runtimeAnimatorController;
                    }
                  }
                  break;
                }
              }
            }
        }
      }
    }
    yield return base.Start();
    yield break;
  }

  protected virtual void OnDestroy()
  {
    if (this.parent != null)
    {
        if (this.Auxiliaries != null && this.Auxiliaries.Length > 0)
        {
            for (int i = 0; i < this.Auxiliaries.Length; i++)
            {
                if (!string.IsNullOrEmpty(this.Auxiliaries[i].Source))
                {
                    // Searched from the original parent, because Start moved these transforms out
                    // of this object's hierarchy.
                    Transform t = this.parent.Search(this.Auxiliaries[i].Source);
                    if (t != null)
                    {
                        GameObject.DestroyObject(t.gameObject);
                    }
                }
            }
        }
    }
  }

  [System.Serializable]
  public class Auxiliary
  {
    /// <summary>
    /// Name searched under this attachment and, on destroy, under the original parent.
    /// </summary>
    public string Source;

    /// <summary>
    /// Name searched under the original parent; the source is moved beneath it.
    /// </summary>
    public string Destination;

    public Auxiliary()
    {
      return;
    }
  }

  [System.Serializable]
  public class ClassController
  {
    /// <summary>
    /// Compared with the AttachmentClass of the parent's WorldPawnAnimatorConstraint.
    /// </summary>
    public string AttachmentClass;

    public RuntimeAnimatorController Controller;

    public ClassController()
    {
      return;
    }
  }

}
