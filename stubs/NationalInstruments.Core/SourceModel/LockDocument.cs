// Stands in for the host framework's document lock (NationalInstruments.SourceModel.Envoys.ILockDocument): the envoy
// service that locks a document against changes, deletion, renaming and moving.
namespace NationalInstruments.SourceModel.Envoys
{
    public interface ILockDocument
    {
        bool IsLocked { get; }

        bool CanDeleteLockedDocument { get; }

        bool CanRenameLockedDocument { get; }

        bool CanMoveLockedDocument { get; }

        void LockDocument();

        void UnlockDocument();
    }
}
