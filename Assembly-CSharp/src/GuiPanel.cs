using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;


public class GuiPanel : Cyrotor.Unity.Gui.GuiPanel
  {
      /// <summary>
      /// List of common, standard values for the .Size property
      /// </summary>
      public static class IconSize
      {
          /// <summary>
          /// Keys for the Size property; StaticString makes comparisons against these values cheap,
          /// and the field values must match the size names the icon data uses.
          /// </summary>
          public static StaticString Large = "Large";
          public static StaticString Small = "Small";
          public static StaticString LogoLarge = "LogoLarge";
          public static StaticString LogoSmall = "LogoSmall";
          public static StaticString Leader = "Leader";
          public static StaticString Mood = "Mood";
          public static StaticString MoodScore = "MoodScore";
          public static StaticString MoodDefeat = "MoodDefeat";
          public static StaticString MoodVictory = "MoodVictory";
          public static StaticString NegotiationLarge = "NegotiationLarge";
      }

      /// <summary>
      /// The game's GUI service (the framework's, with the game's members).
      /// </summary>
      public new IGuiService GuiService
      {
          get { return base.GuiService as IGuiService; }
      }

      /// <summary>
      /// Overridable method, used instead of Show, when the panel is already shown, but needs to updated with new data
      /// </summary>
      public virtual void RefreshContent() {}

      /// <summary>
      /// Shows the panel with the given parameters when hidden; when already visible the parameters
      /// are ignored and only RefreshContent runs, so an override must pull any new data from state
      /// rather than from these parameters.
      /// </summary>
      public virtual void ShowOrRefresh(params object[] parameters)
      {
          if (!IsVisible)
          {
              this.Show(parameters);
          }
          else
              this.RefreshContent();
      }
  }
