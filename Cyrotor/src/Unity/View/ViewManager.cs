using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Gives the view service. Each view lives on an engine object of its own under the manager; it is
    /// made and loaded the first time its type is posted, or when the game's manager loads the views its scene holds.
    /// </summary>
    public class ViewManager : Manager, IViewService
    {
        private readonly List<View> views = new List<View>();

        public View CurrentView { get; private set; }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddService<IViewService>(this);
        }

        public void PostViewChange(Type type, params object[] parameters)
        {
            base.StartCoroutine(this.ChangeView(type, parameters));
        }

        public View FindByType(Type type)
        {
            return this.views.Find(view => type.IsInstanceOfType(view));
        }

        /// <summary>
        /// Makes the view's object under the manager; a game whose views hold other parts makes them here.
        /// </summary>
        protected virtual View CreateView(Type type)
        {
            GameObject gameObject = new GameObject(type.Name);
            gameObject.transform.parent = base.transform;
            return (View)gameObject.AddComponent(type);
        }

        /// <summary>
        /// Makes and loads the view of the type when it is not made yet (a view that the scene holds from the start).
        /// </summary>
        protected IEnumerator LoadView(Type type)
        {
            if (this.FindByType(type) == null)
            {
                View view = this.CreateView(type);
                this.views.Add(view);
                yield return view.Load();
            }
        }

        private IEnumerator ChangeView(Type type, object[] parameters)
        {
            yield return this.LoadView(type);
            View view = this.FindByType(type);
            yield return view.LoadCurrentGame();
            if (this.CurrentView != null && this.CurrentView != view)
            {
                this.CurrentView.Focus(false);
                this.CurrentView.Activate(false);
            }

            this.CurrentView = view;
            view.Activate(true, parameters);
            view.Focus(true);
            Diagnostics.Diagnostics.Log("[View] {0} is the current view.", type.Name);
        }
    }
}
