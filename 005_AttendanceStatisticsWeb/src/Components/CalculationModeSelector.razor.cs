/*
 * Backs a selector that switches absence display between minutes and lessons and edits the lesson
 * length, both held in the shared StateManager. On initialization it loads saved preferences,
 * subscribes to the state's change event and builds the option list. Each later state change
 * rebuilds the localized option labels and rerenders the component. Dispose removes the
 * subscription. Choosing a different mode, or saving a positive lesson length, writes to the state
 * and saves preferences.
 */
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Common.Button;

namespace AttendanceStatistics.Web.Components
{
    public partial class CalculationModeSelector : ComponentBase, IDisposable
    {
        [Inject] TranslationService Localizer { get; set; } = null!;
        [Inject] StateManager State { get; set; } = null!;

        private List<DisplayModeOption> displayModes = new();
        private bool _isEditingLessonLength = false;
        private int _editLessonLength = 0;
        
        /// <summary>
        /// Reads and writes go straight to the shared state, so the selected mode matches what
        /// other components see. Setting the same value again does nothing, while a real change
        /// also closes any open lesson-length edit.
        /// </summary>
        private StateManager.AbsenceDisplayMode selectedMode
        {
            get => State.CurrentAbsenceDisplayMode;
            set
            {
                if (State.CurrentAbsenceDisplayMode != value)
                {
                    State.CurrentAbsenceDisplayMode = value;
                    _isEditingLessonLength = false;
                    State.SavePreferencesAsync();
                }
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // Preferences are loaded before subscribing and before the option list is built, so
            // the first render shows the saved mode.
            await State.LoadPreferencesAsync();
            State.OnChange += HandleStateChange;
            HandleStateChange();
        }

        public void Dispose()
        {
            State.OnChange -= HandleStateChange;
        }

        private async void HandleStateChange()
        {
            // Labels are rebuilt on every state change so they follow the current translation; the
            // list offers only Minutes and Lessons.
            displayModes = new List<DisplayModeOption>
            {
                new()
                {
                    Value = StateManager.AbsenceDisplayMode.Minutes,
                    Label = Localizer["Minutes"]
                },
                new()
                {
                    Value = StateManager.AbsenceDisplayMode.Lessons,
                    Label = Localizer["Lessons"]
                }
            };

            StateHasChanged();
        }

        private void StartEditLessonLength()
        {
            _editLessonLength = State.LessonLengthMinutes;
            _isEditingLessonLength = true;
        }
        
        private async Task SaveLessonLength()
        {
            // Zero or negative input is dropped without saving, but the editor closes either way:
            // entering 0 leaves LessonLengthMinutes unchanged.
            if (_editLessonLength > 0)
            {
                State.LessonLengthMinutes = _editLessonLength;
                await State.SavePreferencesAsync();
            }
            _isEditingLessonLength = false;
        }

        private void CancelEditLessonLength()
        {
            _isEditingLessonLength = false;
        }

        #region Internal Classes

        public class DisplayModeOption
        {
            public StateManager.AbsenceDisplayMode Value { get; set; }
            public string Label { get; set; } = "";
        }

        #endregion
    }
}
