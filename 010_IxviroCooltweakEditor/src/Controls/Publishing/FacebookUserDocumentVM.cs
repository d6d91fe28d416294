/*
 * Holds the editable Facebook fields of one file: a description and a comment, both first read
 * from the file's metadata. Each field has its own list of ActionVM entries. ApplyActionInternal
 * handles a chosen entry in one of three ways: it clears the field, passes the action to
 * OnGlobalAction, or asks for the grouped edition panel to expand. ApplyGlobalActionInternal
 * copies a field from an originating Facebook document into this one. ApplyGroupedEditionChange
 * fills the description prefix and suffix, and every field setter raises a change notification
 * before revalidating.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Extensions;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Web.Social.Facebook;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
  public class FacebookUserDocumentVM
    : Editor.Controls.Publishing.UserDocumentVM
  {
    /// <summary>
    /// Chooses which text field HandleSelectedMetaChangedInternal appends metadata to; None falls
    /// into the default branch, so it behaves like Description.
    /// </summary>
    public enum FocusTargets
    {
      None,
      Description,
      Comment
    }


    /// <summary>
    /// Pairs one operation with the field it acts on; that pair builds both the translation key for
    /// the label and the statistics string.
    /// </summary>
    public class ActionVM : UserDocumentVM.ActionBaseVM
    {
      public enum Actions
      {
        Clear,
        ApplyValueToAll,
        AddPrefixSuffix
      }


      public enum Targets
      {
        Description,
        Comment,
      }


      public ActionVM(Actions action, Targets target)
      {
        Action = action;
        Target = target;
      }


      public override OrganizeDocumentsVM.DocumentTypes DocumentType
      {
        get { return OrganizeDocumentsVM.DocumentTypes.Facebook; }
      }


      public override string Label
      {
        get
        {
          // The key is built from enum member names, so ApplyValueToAll on Description looks up
          // "FBAction_ApplyValueToAll_Description"; renaming a member changes which key is
          // requested.
          var translation = Translator.GetString(
            String.Format("FBAction_{0}_{1}", Action, Target)
            );

          return translation;
        }
      }


      public Actions Action { get; set; }

      public Targets Target { get; set; }


      public override string GetStatData()
      {
        // The "d" format writes numeric enum values, so ApplyValueToAll on Comment gives "1:1";
        // reordering or inserting enum members changes these numbers.
        return String.Format("{0}:{1}",
          Action.ToString("d"),
          Target.ToString("d")
          );
      }
    }


    #region Fields

    /// <summary>
    /// Starts at the enum default, None, so appended metadata goes to the description until a focus
    /// is set.
    /// </summary>
    private FocusTargets selectedFocusTarget;

    private readonly ObservableCollection<ActionVM> descriptionActions =
      new ObservableCollection<ActionVM>();

    private readonly ObservableCollection<ActionVM> commentActions =
      new ObservableCollection<ActionVM>();

    #endregion
    #region Properties

    public FocusTargets SelectedFocusTarget
    {
      get
      {
        return selectedFocusTarget;
      }

      set
      {
        selectedFocusTarget = value;
        OnPropertyChanged("SelectedFocusTarget");
      }
    }


    private string description;

    public string Description
    {
      get
      {
        return description;
      }

      set
      {
        description = value;
        OnPropertyChanged("Description");

        // Revalidation also runs for the null written by Clear and for values copied by
        // ApplyValueToAll, since both go through this setter.
        ValidateDocument();
      }
    }


    private string descriptionPrefix;

    public string DescriptionPrefix
    {
      get
      {
        return descriptionPrefix;
      }

      set
      {
        descriptionPrefix = value;
        OnPropertyChanged("DescriptionPrefix");

        ValidateDocument();
      }
    }


    private string descriptionSuffix;

    public string DescriptionSuffix
    {
      get
      {
        return descriptionSuffix;
      }

      set
      {
        descriptionSuffix = value;
        OnPropertyChanged("DescriptionSuffix");

        ValidateDocument();
      }
    }


    private string comment;

    public string Comment
    {
      get
      {
        return comment;
      }

      set
      {
        comment = value;
        OnPropertyChanged("Comment");

        ValidateDocument();
      }
    }


    public ObservableCollection<ActionVM> DescriptionActions
    {
      get
      {
        return descriptionActions;
      }
    }


    public ObservableCollection<ActionVM> CommentActions
    {
      get
      {
        return commentActions;
      }
    }

    #endregion
    #region Constructors

    public FacebookUserDocumentVM(FileMetaInfo file)
      : base(file)
    {
      // The collections keep insertion order; only the description gets an AddPrefixSuffix entry,
      // and the comment offers just ApplyValueToAll and Clear.
      DescriptionActions.Add(
        new ActionVM(
          ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Description
          ));
      DescriptionActions.Add(
        new ActionVM(
          ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Description
          ));
      DescriptionActions.Add(
        new ActionVM(
          ActionVM.Actions.Clear, ActionVM.Targets.Description
          ));

      CommentActions.Add(
        new ActionVM(
          ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Comment
          ));
      CommentActions.Add(
        new ActionVM(
          ActionVM.Actions.Clear, ActionVM.Targets.Comment
          ));


      // Without metadata both fields stay null; otherwise the description comes from the
      // ImageDescription property and the comment from the Comment property, each assignment
      // revalidating.
      if (file.MetaData != null)
      {
        Description = file.MetaData.GetProperty(
          MetadataDefinitions.CommonProperties.ImageDescription
          );

        Comment = file.MetaData.GetProperty(
          MetadataDefinitions.CommonProperties.Comment
          );
      }
    }

    #endregion
    #region Public methods

    public override OrganizeDocumentsVM.DocumentTypes DocumentType
    {
      get { return OrganizeDocumentsVM.DocumentTypes.Facebook; }
    }

    #endregion
    #region Protected methods

    protected override void ApplyActionInternal(
      UserDocumentVM.ActionBaseVM actionbase
      )
    {
      // An action built for another document type fails the cast and is ignored.
      var action = actionbase as ActionVM;

      if (action == null)
        return;

      switch (action.Action)
      {
        case ActionVM.Actions.ApplyValueToAll:
          // This document's fields are left unchanged here; values move in
          // ApplyGlobalActionInternal, which reads them from the originating document.
          OnGlobalAction(action);
          break;

        case ActionVM.Actions.AddPrefixSuffix:
          // Only asks for the panel to expand; the prefix and suffix reach this document later
          // through ApplyGroupedEditionChange.
          OnUpdateGroupedEditionPanelExpansion(true);
          break;

        case ActionVM.Actions.Clear:
          switch (action.Target)
          {
            case FacebookUserDocumentVM.ActionVM.Targets.Description:
              Description = null;
              break;

            case FacebookUserDocumentVM.ActionVM.Targets.Comment:
              Comment = null;
              break;
          }
          break;
      }
    }


    protected override void ApplyGlobalActionInternal(
      UserDocumentVM.ActionBaseVM actionbase,
      UserDocumentVM originatingDocument
      )
    {
      var action = actionbase as ActionVM;

      if (action == null)
        return;

      // Values can be copied only from another Facebook document; any other originating type
      // leaves this document unchanged.
      var originatingFbDocument = originatingDocument
        as FacebookUserDocumentVM;

      if (originatingFbDocument == null)
        return;

      // Only ApplyValueToAll has a case; a Clear or AddPrefixSuffix action arriving here does
      // nothing.
      switch (action.Action)
      {
        case ActionVM.Actions.ApplyValueToAll:
          switch (action.Target)
          {
            case ActionVM.Targets.Comment:
              Comment = originatingFbDocument.Comment;
              break;

            case ActionVM.Targets.Description:
              Description = originatingFbDocument.Description;
              break;
          }
          break;
      }
    }


    public override void ApplyGroupedEditionChange(
      OrganizeDocumentsVM.GroupedEditionData data
      )
    {
      // Templates are resolved with this document's own file and Index, so one shared prefix can
      // give different text for each document.
      var fileContext = new RenameOutputRule.FileContextInfo(File, Index);

      DescriptionPrefix = RenameOutputRule.GetResolvedString(
        data.PrefixText,
        fileContext
        );

      DescriptionSuffix = RenameOutputRule.GetResolvedString(
        data.SuffixText,
        fileContext
        );
    }


    protected override void HandleSelectedMetaChangedInternal()
    {
      // Appends the selected metadata text to the focused field. C# concatenation treats null as
      // empty, so a null comment plus "f/2.8" becomes "f/2.8".
      switch (SelectedFocusTarget)
      {
        case FacebookUserDocumentVM.FocusTargets.Comment:
          Comment += SelectedMetadata.DisplayValue;
          break;

        default:
          Description += SelectedMetadata.DisplayValue;
          break;
      }
    }


    /// <summary>
    /// The Facebook document adds no checks of its own, alone or against the other documents.
    /// </summary>
    protected override void ValidateInternal()
    {
    }


    protected override void ValidateInternal(
      IList<UserDocumentVM> documents
      )
    {
    }

    #endregion
  }
}
