using System;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Common.Features
{
    /// <summary>
    /// Undo-Redo'da kullanılacak eylemleri temsil eden sınıfın soyutlama (Base) sınıfıdır.
    /// </summary>
    public abstract class UndoRedoActionBase : IEquatable<IUndoRedoAction>, IEquatable<UndoRedoActionBase>, IUndoRedoAction
    {
        #region id
        /// <summary>
        /// Eylemin tekil belirleyicisini alır veya ayarlar.
        /// </summary>
        public Guid Id { get; protected set; }
        #endregion

        #region ActionState
        /// <summary>
        /// Eylemin durumunu alır veya ayarlar.
        /// </summary>
        public ActionStates ActionState { get; protected set; }
        #endregion

        #region ActionDateCreation
        /// <summary>
        /// Eylemin hangi tarihte oluştuğunu belirleyen değeri alır veya ayarlar.
        /// </summary>
        public DateTime DateCreation { get; protected set; }
        #endregion

        #region IsUndoEnabled
        /// <summary>
        /// Eylemin "Geri al (Undo)" konsiplinin desteklenip desteklenmediğini belirler.
        /// </summary>
        public abstract bool IsUndoEnabled { get; }
        #endregion

        #region ActionCompleted
        /// <summary>
        /// Eylem başarı ile tamamlandığında tetiklenir
        /// </summary>
        public event EventHandler ActionCompleted;

        /// <summary>
        /// Eylem tamamlandığında tetikleyen metodu çağırır.
        /// </summary>
        protected void OnActionCompleted()
        {
            // The null check skips raising when there are no subscribers; invoking a null delegate
            // would throw.
            if (ActionCompleted != null)
            {
                this.ActionCompleted(this, new EventArgs());
            }
        }
        #endregion

        #region ActionDiscarded
        /// <summary>
        /// Eylem iptal edildiğinde tetiklenir.
        /// </summary>
        public event EventHandler ActionDiscarded;

        /// <summary>
        /// Eylem iptal edildiğinde ilgili olayı çağırır.
        /// </summary>
        protected void OnActionDiscarded()
        {
            if (ActionDiscarded != null)
            {
                this.ActionDiscarded(this, new EventArgs());
            }
        }
        #endregion

        #region ActionUndo
        /// <summary>
        /// Eylem "Geri al (Undo)" konsiplinin desteklenmesi durumunda, 
        /// eylemin geri alınması durumunda tetiklenir.
        /// </summary>
        public event EventHandler ActionUndo;

        /// <summary>
        /// Eylem geri alındığında ilgili olayı çağırır.
        /// </summary>
        protected void OnActionUndo()
        {
            if (ActionUndo != null)
            {
                ActionUndo(this, new EventArgs());
            }
        }
        #endregion

        #region Label
        /// <summary>
        /// Eylemin gerçekleştirilmesi esnasında kullanılacak etiketi alır.
        /// </summary>
        public abstract string Label { get; }
        #endregion

        #region ActionDateCommit
        /// <summary>
        /// Eylemin hangi tarihte gerçekleştiğini belirleyen değeri alır veya ayarlar.
        /// </summary>
        public DateTime DateCommit { get; protected set; }
        #endregion

        /// <summary>
        /// UndoRedoActionBase sınıfını tanımlar.
        /// </summary>
        protected UndoRedoActionBase()
            : base()
        {
            // Each instance gets a fresh Guid, and equality compares only this Id, so two
            // separately constructed actions are never equal even if they hold the same data.
            this.Id = Guid.NewGuid();
            this.ActionState = ActionStates.Created;
            // Local time is used here and for DateCommit, so the two values are comparable with
            // each other.
            this.DateCreation = DateTime.Now;
        }

        #region public methods

        /// <summary>
        /// Eylemin yazılmaya hazır olduğunu beirtir.
        /// </summary>
        public void SetRegistered()
        {
            // Registration is allowed only once and only straight after construction; calling it
            // again, or after Commit or Discard, throws.
            if (this.ActionState != ActionStates.Created)
            {
                throw new InvalidArgumentException(
                    "actionState",
                    string.Format(
                        "SetRegistered, sadece Created durumundaki eylemler için kullanılır. Eylemin mevcut durumu: {0}, beklenen durum: {1}",
                        ActionStates.Registered,
                        ActionStates.Created
                    )
                );
            }
            this.ActionState = ActionStates.Registered;
        }

        /// <summary>
        /// Eylemin tamamlandığı bilgisini ifade eder.
        /// </summary>
        public void Commit()
        {
            // Commit requires Registered, so an action must pass through SetRegistered first, and
            // a committed or discarded action cannot be committed again.
            if (this.ActionState != ActionStates.Registered)
            {
                throw new InvalidArgumentException(
                   "actionState",
                   string.Format(
                       "SetRegistered, Registered durumundaki eylemler için kullanılır. Eylemin mevcut durumu: {0}",
                       ActionStates.Registered
                   )
               );
            }
            // The state and the commit time are set before the event is raised, so ActionCompleted
            // handlers already see Achieved and a valid DateCommit.
            this.ActionState = ActionStates.Achieved;
            this.DateCommit = DateTime.Now;
            this.OnActionCompleted();
        }

        /// <summary>
        /// Eylemin iptal edildiğini ifade eder.
        /// </summary>
        public void Discard()
        {
            // Discard has the same precondition as Commit, so Registered leads to exactly one of
            // Achieved or Discarded, and neither can follow the other.
            if (this.ActionState != ActionStates.Registered)
            {
                throw new InvalidArgumentException(
                   "actionState",
                   string.Format(
                       "Discard, Registered durumundaki eylemler için kullanılır. Eylemin mevcut durumu: {0}",
                       ActionStates.Registered
                   )
               );
            }
            // The state is set before the event is raised, so ActionDiscarded handlers already see
            // Discarded.
            this.ActionState = ActionStates.Discarded;
            this.OnActionDiscarded();
        }

        /// <summary>
        /// Eylemi geri alır.
        /// </summary>
        public void Undo()
        {
            // Undo is accepted only after Commit; a registered, discarded or removed action
            // throws.
            if (this.ActionState != ActionStates.Achieved)
            {
                throw new InvalidArgumentException(
                   "actionState",
                   string.Format(
                       "Undo, Achieved durumundaki eylemler için kullanılır. Eylemin mevcut durumu: {0}",
                       ActionStates.Achieved
                   )
               );
            }
            this.ActionState = ActionStates.Undone;
            this.OnActionUndo();
        }

        /// <summary>
        /// Eylemi ve bu eyleme ait tüm kaynakları temizler.
        /// </summary>
        public void Clear()
        {
            // Clear checks no state and can be called at any point. Subclass cleanup runs before
            // the state becomes Removed; if ClearInternal throws, the previous state is kept.
            this.ClearInternal();
            this.ActionState = ActionStates.Removed;
        }

        /// <summary>
        /// Eylemi ve bu eyleme ait tüm kaynakları temizleyen nesneye özgü lojiği gerçekleştirir.
        /// </summary>
        protected abstract void ClearInternal();
        #endregion

        #region protected methods
        /// <summary>
        /// Propery erişimi öncesi, 
        /// nesnenin geçerliliğini kontrol eder.
        /// </summary>
        protected void CheckPropertyAvailabilityState()
        {
            // Only Registered, Achieved and Undone pass; subclasses call this before exposing
            // property values that are valid only in those states.
            if (this.ActionState == ActionStates.Created
                || this.ActionState == ActionStates.Discarded
                || this.ActionState == ActionStates.Removed)
            {
                throw new InvalidArgumentException(
                    "ActionState",
                    string.Format(
                        "Eylemin mevcut durumunda nesneye ait özellikler geçerli değil, eylemin mevcut durumu: {0}",
                        this.ActionState
                    )
               );
            }
        }
        #endregion

        #region IEquatable<IUndoRedoAction>, IEquatable<UndoRedoActionBase> members

        /// <summary>
        /// Mevcut nesneyi, belirtilen bir nesneyle karşılaştırır ve mevcut nesnenin eşit olup olmadığını gösteren bir değer döndürür.
        /// </summary>
        /// <param name="other">
        /// Bu nesneyle karşılaştırılacak bir nesne.
        /// </param>
        /// <returns>
        /// true geçerli nesne parametresi ile eşit türünde, aksi takdirde bu başka bir nesne eşit ve / veya bir null için geçerli nesneyi aynı ise true; Başka false.
        /// </returns>
        public bool Equals(IUndoRedoAction other)
        {
            // A null argument is never equal, so comparing against null does not throw.
            if (other == null)
            {
                return false;
            }

            // Only ids are compared, so different action types with the same Id count as equal.
            return this.Id == other.Id;
        }

        /// <summary>
        /// Mevcut nesneyi, başka bir UndoRedoActionBase nesnesiyle karşılaştırır ve mevcut nesnenin eşit olup olmadığını gösteren bir değer döndürür.
        /// </summary>
        /// <param name="other">
        /// Bu nesneyle karşılaştırılacak bir nesne.
        /// </param>
        /// <returns>
        /// true geçerli nesne parametresi ile eşit türünde, aksi takdirde bu başka bir nesne eşit ve / veya bir null için geçerli nesneyi aynı ise true; Başka false.
        /// </returns>
        public bool Equals(UndoRedoActionBase other)
        {
            // Casting to the interface routes null through the same null check and keeps both
            // Equals overloads consistent.
            return this.Equals((IUndoRedoAction)other);
        }

        #endregion
        /// <summary>
        /// Eylemin durum sabitleri
        /// </summary>
        public enum ActionStates
        {
            /// <summary>
            /// Eylem yeni oluşturuldu.
            /// </summary>
            Created,

            /// <summary>
            /// Eylem yazılmaya hazır.
            /// </summary>
            Registered,

            /// <summary>
            /// Eylem gerçekleşti.
            /// </summary>
            Achieved,

            /// <summary>
            /// Eylem iptal edildi
            /// </summary>
            Discarded,

            /// <summary>
            /// Eylem geri alındı.
            /// </summary>
            Undone,

            /// <summary>
            /// Eylem kaldırıldı.
            /// </summary>
            Removed
        }
    }
}
