using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;
using DorneLio.Droid.Interactor;

namespace DorneLio.Droid
{
    //This class points back to the GattOwner
    //When a failure is identified, we fire a restart
    //This is necessary as Gatt has a tendency to connect while idle, then fail to subscribe 
    //or write characteristics.
    //The only way to resolve this is with a gatt restart
    public class GattFailureListener
    {
        private GattOwner _listening;
        private ReaderInteractor _interactor;

        public GattFailureListener(GattOwner listening)
        {
            _listening = listening;
        }

        public void AttachInteractor(IReaderInteractor interactor)
        {
            // The cast throws InvalidCastException if any other IReaderInteractor implementation
            // is passed.
            _interactor = (ReaderInteractor) interactor;
            _interactor.AddListener(this);
        }

        /// <summary>
        /// Every reported failure triggers a full GATT restart through the owner.
        /// </summary>
        public void NotifyFailure()
        {
            _listening.GattRestart();
        }
    }
}
