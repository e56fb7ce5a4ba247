/*
 * Groups nine main-frame diagnosis items behind one object and turns every result change into a
 * signal on one AutoResetEvent. The constructor builds the items and keeps a typed field for each
 * named property plus an array for indexed access. It then attaches one handler to each item's
 * Updated event, and that handler calls Set on ResultUpdated. ClearResults and Dispose detach the
 * handler before they touch the children.
 */
using System;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class MainFrameDiagnosis : AutoMarshalByRefObject, IMainFrameDiagnosis, IDisposable
    {
        private IControlUnitIO cuio;

        private MainFrameDiagnosisTriggerIO triggerIO;
        private MainFrameDiagnosisDigitalIO digitalIO;
        private MainFrameDiagnosisTouchPanel touchPanel;
        private MainFrameDiagnosisLcd lcd;
        private MainFrameDiagnosisInterlockOpen interlockOpen;
        private MainFrameDiagnosisInterlockClose interlockClose;
        private MainFrameDiagnosisHighVoltageLed highVoltageLed;
        private MainFrameDiagnosisMeasurementLed measurementLed;
        private MainFrameDiagnosisKeys keys;
        private IMainFrameDiagnosisItem[] items;
        private AutoResetEvent resultUpdated;

        public MainFrameDiagnosis(IControlUnitIO cuio)
        {
            // The field is assigned inside the argument, so cuio is stored before Throw.ForNull
            // sees it; every item that talks to the instrument shares this instance.
            Throw.ForNull(this.cuio = cuio);
            // Array order fixes the indexer: 0 trigger I/O, 1 digital I/O, 2 touch panel, 3 LCD, 4
            // interlock open, 5 interlock close, 6 high-voltage LED, 7 measurement LED, 8 keys, so
            // Count is 9.
            items = new IMainFrameDiagnosisItem[]
            {
                triggerIO = new MainFrameDiagnosisTriggerIO(cuio),
                digitalIO = new MainFrameDiagnosisDigitalIO(cuio),
                touchPanel = new MainFrameDiagnosisTouchPanel(),
                lcd = new MainFrameDiagnosisLcd(),
                interlockOpen = new MainFrameDiagnosisInterlockOpen(cuio),
                interlockClose = new MainFrameDiagnosisInterlockClose(cuio),
                highVoltageLed = new MainFrameDiagnosisHighVoltageLed(cuio),
                measurementLed = new MainFrameDiagnosisMeasurementLed(),
                keys = new MainFrameDiagnosisKeys(),
            };
            // Each class in the array derives from MainFrameDiagnosisItem, so this cast to reach
            // Updated cannot fail.
            foreach (var item in items)
            {
                ((MainFrameDiagnosisItem)item).Updated += AssertResultUpdate;
            }
            // Created unsignalled, so a wait on ResultUpdated blocks until the first result change
            // or ClearResults.
            resultUpdated = new AutoResetEvent(false);
        }

        public IMainFrameDiagnosisTriggerIO TriggerIO => triggerIO;
        public IMainFrameDiagnosisDigitalIO DigitalIO => digitalIO;
        public IMainFrameDiagnosisTouchPanel TouchPanel => touchPanel;
        public IMainFrameDiagnosisLcd Lcd => lcd;
        public IMainFrameDiagnosisInterlockOpen InterlockOpen => interlockOpen;
        public IMainFrameDiagnosisInterlockClose InterlockClose => interlockClose;
        public IMainFrameDiagnosisHighVoltageLed HighVoltageLed => highVoltageLed;
        public IMainFrameDiagnosisMeasurementLed MeasurementLed => measurementLed;
        public IMainFrameDiagnosisKeys Keys => keys;
        public int Count => items.Length;
        public IMainFrameDiagnosisItem this[int index] => items[index];
        public AutoResetEvent ResultUpdated => resultUpdated;

        /// <summary>
        /// Handlers are removed before the event is closed, so a child that later calls
        /// UpdateResult cannot reach Set on a closed handle; only the three items holding a mutex
        /// are disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in items)
            {
                ((MainFrameDiagnosisItem)item).Updated -= AssertResultUpdate;
            }
            resultUpdated.Close();
            // If a blink is still open, this sends an abort through the shared cuio before its
            // mutex is closed.
            highVoltageLed.Dispose();
            digitalIO.Dispose();
            triggerIO.Dispose();
        }

        /// <summary>
        /// Because ResultUpdated is an AutoResetEvent, the single Set at the end releases one
        /// waiting thread, which can then read the cleared results.
        /// </summary>
        public void ClearResults()
        {
            //We need to temporarily suppress firing the event
            //while invoking clear methods on all children
            foreach (var item in items)
            {
                ((MainFrameDiagnosisItem)item).Updated -= AssertResultUpdate;
            }
            foreach (var item in items)
            {
                ((MainFrameDiagnosisItem)item).Clear();
            }
            //After that we are fixing our own event state
            foreach (var item in items)
            {
                ((MainFrameDiagnosisItem)item).Updated += AssertResultUpdate;
            }
            //And dispatch one and only event
            resultUpdated.Set();
        }

        public void ThrowRuntimeException()
        {
            // Delegates entirely to cuio.AssertOnline and adds no check of its own.
            cuio.AssertOnline();
        }

        //////////////////////////////////////////////////////
        //                     PRIVATES                     //
        //////////////////////////////////////////////////////
        private void AssertResultUpdate(object sender, EventArgs args)
        {
            // Several Sets before anyone waits collapse into one signal, so a waiter learns that
            // something changed, not how many updates happened.
            resultUpdated.Set();
        }
    }
}
