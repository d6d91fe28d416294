/*
 * Shows a summary once processing finishes: the number of files processed, their total size and
 * how long the processing took. OnFocusInternal copies those three figures from the provider into
 * this model. Each of their setters also raises change notifications for the display properties
 * built from it, so bound labels recompute on the next read. The display properties hold no state
 * of their own and recalculate from the raw values every time they are read. The remaining flags
 * (view mode, hover state of the share buttons, carousel step) are bindable state that this class
 * only stores and announces.
 */
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Common;
using System;
using Ixviro.Cooltweak.UI.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class ProcessSummaryVM : WorkflowItemBaseVM
    {
        /// <summary>
        /// Backing field for ProcessFileCount; it is only set through the property, so the label
        /// notification is never skipped.
        /// </summary>
        private int processFileCount;
        /// <summary>
        /// Ayk캼r캼lan dosya say캼s캼
        /// </summary>
        public int ProcessFileCount
        {
            get
            {
                return processFileCount;
            }
            set
            {
                processFileCount = value;
                // The label depends on the count, so it is announced alongside it; the setter does
                // not compare old and new values and raises both notifications on every
                // assignment.
                OnPropertyChanged("ProcessFileCountLabel");
                OnPropertyChanged("ProcessFileCount");
            }
        }

        [LocalizableProperty]
        /// <summary>
        /// Ayk캼r캼lan dosya say캼s캼n캼 uygun 칞o캼ul tekil halini ayarlayarak g칬sterir
        /// </summary>
        public string ProcessFileCountLabel
        {
            get
            {
                // Only a count greater than one takes the plural key, so 0 and 1 both get the
                // singular text.
                return (ProcessFileCount > 1) ? Translator.GetString("multiLiterals_dosyalarayklanmtr") : Translator.GetString("literals_dosyaaykland캼");
            }
        }

        /// <summary>
        /// Raw total size as supplied by the provider; formatting happens only in the display
        /// properties.
        /// </summary>
        private double processedFileByteWeight;
        /// <summary>
        /// Ayk캼r캼lan dosyalar캼n toplam a캼rl캼캼
        /// </summary>
        public double ProcessedFileByteWeight
        {
            get
            {
                return processedFileByteWeight;
            }
            set
            {
                processedFileByteWeight = value;
                // Both the number and its unit are derived from this value, so both must be
                // announced or a bound unit label could go stale.
                OnPropertyChanged("ProcessedFileDisplayWeight");
                OnPropertyChanged("ProcessedFileDisplayWeightUnit");
                OnPropertyChanged("ProcessedFileByteWeight");
            }
        }

        [LocalizableProperty]
        /// <summary>
        /// ProcessedFileByteWeight alan캼nda tutulan a캼rl캼캼 regional olarak 칬l칞eklendirerek g칬sterir
        /// </summary>
        public string ProcessedFileDisplayWeight
        {
            get
            {
                // GetAdjustedSize is called with the same arguments here and in
                // ProcessedFileDisplayWeightUnit, so the number and the unit always come from the
                // same scaling.
                var info = FormattingExtensions.GetAdjustedSize(ProcessedFileByteWeight, WeightUnits.KiloByte, 0);
                return info.Weight.ToString();
            }
        }

        /// <summary>
        /// 캻ndirilen dosyalar캼n toplam a캼rl캼캼
        /// </summary>
        [LocalizableProperty]
        public string ProcessedFileDisplayWeightUnit
        {
            get
            {
                var info = FormattingExtensions.GetAdjustedSize(ProcessedFileByteWeight, WeightUnits.KiloByte, 0);
                // The returned Unit is a resource key passed through the translator, not display
                // text.
                return Translator.GetString(info.Unit);
            }
        }

        private TimeSpan processingDuration;
        /// <summary>
        /// 캻륿em s칲resi
        /// </summary>
        public TimeSpan ProcessingDuration
        {
            get
            {
                return processingDuration;
            }
            set
            {
                processingDuration = value;
                OnPropertyChanged("ProcessingDisplayDuration");
                OnPropertyChanged("ProcessingDuration");
            }
        }

        /// <summary>
        /// KIndirim s칲resini dakika-saniye olarak de륷ri d칬nd칲r칲r
        /// </summary>
        public string ProcessingDisplayDuration
        {
            get
            {
                var time = ProcessingDuration;
                // Under a minute only the seconds are shown, e.g. 45 s gives 45"; otherwise whole
                // minutes are floored and the seconds component is appended, e.g. 125 s gives 2'
                // 5", and 3725 s gives 62' 5" because hours are folded into TotalMinutes.
                return (time.TotalSeconds < 60) ? time.Seconds + "\""
                    : string.Format("{0}' {1}\"", Math.Floor(ProcessingDuration.TotalMinutes), ProcessingDuration.Seconds);
            }
        }

        /// <summary>
        /// Chooses between the simple and the extended layout of the final screen.
        /// </summary>
        private bool isExtendedView;
        /// <summary>
        /// Dosya i륿em a르masy sonlanana kadar arka planda devam ederken, kullan캼c캼n캼n program ile etkile를m g칬sterdi를si son ekran g칬r칲n칲m칲
        /// Bfc (Basit) ve Genisletilmis 
        /// </summary>
        public bool IsExtendedView
        {
            get
            {
                return isExtendedView;
            }
            set
            {
                isExtendedView = value;
                OnPropertyChanged("IsExtendedView");
            }
        }

        /// <summary>
        /// Hover flags for the share buttons, held here so the view can bind to them; each setter
        /// simply raises its own notification.
        /// </summary>
        private bool isTwitterButtonMouseOver;
        public bool IsTwitterButtonMouseOver
        {
            get
            {
                return isTwitterButtonMouseOver;
            }
            set
            {
                isTwitterButtonMouseOver = value;
                OnPropertyChanged("IsTwitterButtonMouseOver");
            }
        }

        private bool isFacebookButtonMouseOver;
        public bool IsFacebookButtonMouseOver
        {
            get
            {
                return isFacebookButtonMouseOver;
            }
            set
            {
                isFacebookButtonMouseOver = value;
                OnPropertyChanged("IsFacebookButtonMouseOver");
            }
        }

        private bool isTumblrButtonMouseOver;
        public bool IsTumblrButtonMouseOver
        {
            get
            {
                return isTumblrButtonMouseOver;
            }
            set
            {
                isTumblrButtonMouseOver = value;
                OnPropertyChanged("IsTumblrButtonMouseOver");
            }
        }
        public override WorkflowSteps WorkflowStep
        {
            get
            {
                // Identifies this model to the workflow as the process summary step.
                return WorkflowSteps.ProcessSummary;
            }
        }

        /// <summary>
        /// Pages the carousel can show; SelectedCarouselStep holds the current one.
        /// </summary>
        public enum CarouselSteps
        {
            Translate,
            Feedback,
            Donate
        }

        private CarouselSteps selectedCarouselStep;
        public CarouselSteps SelectedCarouselStep
        {
            get
            {
                return selectedCarouselStep;
            }
            set
            {
                selectedCarouselStep = value;
                OnPropertyChanged("SelectedCarouselStep");
            }

        }


        /// <summary>
        /// Hides the base Provider with a typed view; the cast yields null if the base provider is
        /// not an IProcessSummaryProvider.
        /// </summary>
        public new IProcessSummaryProvider Provider
        {
            get
            {
                return base.Provider as IProcessSummaryProvider;  
            }
        }
       

        public ProcessSummaryVM(IProcessSummaryProvider provider)
            : base(provider)
        {

        }

        /// <summary>
        /// Returns false unconditionally, unlike NextStepInternal, which always returns true.
        /// </summary>
        protected override bool PreviousStepInternal()
        {
            return false;
        }

        protected override bool NextStepInternal()
        {
            return true;
        }

        protected override void OnFocusInternal()
        {
            // Guards against a null typed provider; without a provider the figures keep their
            // previous values.
            if (Provider != null)
            {
                // Assigning through the properties rather than the fields ensures the derived
                // labels are announced.
                this.ProcessFileCount = Provider.ProcessedFileCount;
                this.ProcessedFileByteWeight = Provider.ProcessedFileByteWeight;
                this.ProcessingDuration = Provider.ProcessingDuration;
            }
        }

        protected override void OnLostFocusInternal()
        {
        }

        protected override void OnWorkflowEndInternal()
        {
        }

        protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)
        {
        }

        protected override void OnHostModalContextChangeInternal(bool isModalContext)
        {
        }
    }
}
