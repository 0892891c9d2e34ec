/*
 * Shows serving sizes as read-only cells and puts one shared editor cell in place of whichever
 * model is in edit mode. The editor's remove, primary and secondary events go to the base
 * container's handlers. When an added cell's model is in edit mode, that cell is hidden and the
 * editor is appended. After each primary action, FindActiveEditor rescans the cells, and SetEditor
 * moves the editor in front of the matching read-only cell while hiding that cell.
 * activeeditormodel records which model the editor currently shows.
 */
using System;
using System.Collections.Generic;
using FoodJournal.Controls.Cells;
using FoodJournal.Framework.Logging;
using FoodJournal.Interfaces;
using FoodJournal.Models;
using Xamarin.Forms;

namespace FoodJournal.Controls.Containers
{
    public class ServingSizesContainer : ItemsContainer
    {
        /// <summary>
        /// One editor instance is reused for every model, so only one model can be edited at a
        /// time.
        /// </summary>
        private ServingSizeEditorCell editorcell;
        private ServingSizeModel activeeditormodel;

        public ServingSizesContainer()
        {
            CellType = typeof(ServingSizeReadOnlyCell);
            Indent = 39;

            editorcell = new ServingSizeEditorCell();
            editorcell.Removed += ItemsContainer_Removed;
            editorcell.PrimaryEventRaised += ItemsContainer_PrimaryEventRaised;
            editorcell.SecondaryEventRaised += ItemsContainer_SecondaryEventRaised;
        }

        /// <summary>
        /// The primary action may have changed which model is in edit mode, so the editor's
        /// position is recomputed.
        /// </summary>
        protected override void AfterPrimaryAction(object o)
        {
            FindActiveEditor();
        }

        protected override void OnViewAdded(View view)
        {
            var cell = view as ServingSizeReadOnlyCell;
            var model = cell.BindingContext as ServingSizeModel;

            if (model.IsEditMode)
            {
                view.IsVisible = false;
                editorcell.BindingContext = model;
                Views.Add(editorcell);
                activeeditormodel = model;
            }
        }

        private void FindActiveEditor()
        {
            ServingSizeModel model = null;
            // If several models are in edit mode, the last one found wins; null means none, which
            // hides the editor.
            foreach (var v in Views)
            {
                if (v is ServingSizeReadOnlyCell readonlycell)
                {
                    if (readonlycell.BindingContext is ServingSizeModel readonlyModel)
                    {
                        if (readonlyModel.IsEditMode)
                            model = readonlyModel;
                    }
                }
            }

            SetEditor(model);
        }

        private void SetEditor(ServingSizeModel model)
        {
            try
            {
                // The same model, including both being null, leaves the layout untouched.
                if (activeeditormodel == model)
                    return;

                //Reset
                if (activeeditormodel != null)
                    Views.Remove(editorcell);

                // The editor is removed before this copy is taken, so indexes match the read-only
                // cells. With cells A, B, C and B being edited, i=1 gives A, editor, B, C with B
                // hidden.
                var oldCells = new List<View>(Views);
                for (int i = 0; i < oldCells.Count; i++)
                {
                    var fcell = oldCells[i];
                    if (fcell is ServingSizeReadOnlyCell tcell)
                    {
                        var tmodel = tcell.BindingContext as ServingSizeModel;

                        if (tmodel == model)
                            Views.Insert(i, editorcell);

                        tcell.IsVisible = tmodel != model;
                    }
                }

                if (model != null)
                    editorcell.BindingContext = model;

                editorcell.IsVisible = model != null;
                activeeditormodel = model;
            }
            catch (Exception ex)
            {
                // Layout failures are logged as warnings instead of propagating to the caller.
                Logger.Warning(ex, nameof(SetEditor));
            }
        }
    }
}
