/*
 * Drives one firmware update and reports progress through IUpdateStatus. A zip archive has its
 * FPGA, system, AMX and CRB parts sent in that order, while a single S-record file goes through
 * UploadSrec. For core updates, flash is read before uploading and written back afterwards, and
 * zip archives then get a matching calibration entry. The snapshot lives in flashData, so
 * BackupFlash must run before RestoreFlash within one Run.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using MixCommon;
using MixFirmware.Properties;
using MixHardware;
using static MixFirmware.SystemVerifier;

namespace MixFirmware
{
   class FirmwareUpdater
   {
      private IdaxPlatform Instr
      {
         get;
         set;
      }

      private IUpdateStatus Status
      {
         get;
         set;
      }

      private FlashData flashData;

      public string AmxVersion { get; private set; }
      public string CrbVersion { get; private set; }

      private bool ServiceMode { get; set; }

      public FirmwareUpdater( IdaxPlatform instr, IUpdateStatus status, bool serviceMode )
      {
         Instr = instr;
         Status = status;
         ServiceMode = serviceMode;
      }

      /// <summary>
      /// For any type other than Zip, file stays null and fileName is treated as one S-record file.
      /// </summary>
      public void Run( FileTypeEnum fileType, string fileName )
      {
         FirmwareFile file = null;

         // open & decompress the zip file
         if( FileTypeEnum.Zip == fileType )
         {
            Status.SetStatus2( "Opening file..." );
            file = FirmwareFile.LoadZip( fileName );
         }

         // Flash is saved and restored only around a zip marked CoreUpdate or an SRecFw or
         // SRecFpga file. SRecAmx, SRecXvu and non-core zips skip both steps.
         bool backup = (file != null && file.CoreUpdate)
            || FileTypeEnum.SRecFw == fileType
            || FileTypeEnum.SRecFpga == fileType;

         if( backup )
         {
            // reset caption
            Status.ShowProgressBar();
            // flash backup
            BackupFlash();

            if( Status.RestartMachine() )
               Status.SetStatus1( Resources.FirmwareUploading );
            else
               Status.SetStatus1( Resources.FirmwareThanksUploading );
         }

         // reset caption
         Status.ShowProgressBar();
         // don't want to cancel anymore
         Status.ShowCancelWarning = true;

         // FPGA and system images go through the bootloader first. The instrument must be online
         // before the AMX and CRB updates, whose failures only leave the version empty.
         if( null != file )
         {
            // update FPGA
            UploadFpga( file );
            // update system
            UploadSys( file );
            // wait until online
            Instr.WaitOnline();

            // amx
            AmxVersion = UploadAmx( file );

            // crb
            CrbVersion = UploadCrb( file );
         }
         else
         {
            UploadSrec( fileType, fileName );
            // wait until online
            Instr.WaitOnline();
         }

         if( backup )
         {
            // RestoreFlash gets up to three attempts. A success breaks out with except cleared,
            // and the last exception is rethrown only when all three attempts throw.
            Exception except = null;

            // try to restore, rebooting several times if necessary
            for( int jj = 0; jj < 3; jj++ )
            {
               try
               {
                  RestoreFlash();
                  except = null;
               }
               catch( Exception ex )
               {
                  except = ex;
                  continue;
               }
               break;
            }
            if( null != except )
               throw except;
         }

         // Reading calibration first refreshes CalibrationDoc, which UpdateCalData uses for the
         // serial check and the merge.
         if( null != file )
         {
            // read calibration data so that it shows up the next time
            Instr.ReadCalibrationData();
            UpdateCalData( file );
         }

         if( backup )
         {
            if( Status.RestartMachine() )
               Status.SetStatus1( Resources.FirmwareWait );
            else
               Status.SetStatus1( Resources.FirmwareThanksWait );

            // reset caption
            Status.ShowProgressBar();

            // wait until online
            Instr.WaitOnline();
         }
      }

      /// <summary>
      /// Any exception from the AMX update becomes an empty version string, so Run still goes on to
      /// the CRB update and the restore.
      /// </summary>
      private string UploadAmx( FirmwareFile file )
      {
         try
         {
            return Instr.AmxUpdate( file.AmxStream, Status.UpdateWorker );
         }
         catch (Exception)
         {
            return string.Empty;
         }
      }

      private string UploadCrb( FirmwareFile file )
      {
         try
         {
            return Instr.Xvu.Update( file.CrbStream, Status.UpdateWorker );
         }
         catch (Exception)
         {
            return string.Empty;
         }
      }

      /// <summary>
      /// Does nothing when the archive has no FPGA image. Otherwise it resets the captions after
      /// the bootloader write.
      /// </summary>
      private void UploadFpga( FirmwareFile file )
      {
         if( file.FpgaStream != null )
         {
            Status.SetStatus2( "Updating FPGA..." );
            Instr.BootloaderSRecord( file.FpgaStream, IdaxPlatform.SRecType.Fpga, Status.UpdateWorker );

            if( Status.RestartMachine() )
               Status.SetStatus1( Resources.FirmwareUploading );
            else
               Status.SetStatus1( Resources.FirmwareThanksUploading );
            Status.ShowProgressBar();
         }
      }

      private void UploadSys( FirmwareFile file )
      {
         if( file.SysStream != null )
         {
            Status.SetStatus2( "Updating system..." );
            Instr.BootloaderSRecord( file.SysStream, IdaxPlatform.SRecType.Fw, Status.UpdateWorker );
         }
      }

      /// <summary>
      /// Dispatches on the S-record type. AMX and XVU files also set the version properties, and
      /// any other type uploads nothing.
      /// </summary>
      private void UploadSrec( FileTypeEnum fileType, string fileName )
      {
         Status.SetStatus2( "Updating system..." );

         switch( fileType )
         {
            case FileTypeEnum.SRecFw:
               Instr.BootloaderSRecord( fileName, IdaxPlatform.SRecType.Fw, Status.UpdateWorker );
               break;
            case FileTypeEnum.SRecFpga:
               Instr.BootloaderSRecord( fileName, IdaxPlatform.SRecType.Fpga, Status.UpdateWorker );
               break;
            case FileTypeEnum.SRecAmx:
               AmxVersion = Instr.AmxUpdate( fileName, Status.UpdateWorker );
               break;
            case FileTypeEnum.SRecXvu:
               CrbVersion = Instr.Xvu.Update( fileName, Status.UpdateWorker );
               break;
         }
      }

      /// <summary>
      /// Repeats the read until it succeeds or the user chooses. Abort throws and ends Run before
      /// any upload, and Ignore leaves flashData null so the restore does nothing.
      /// </summary>
      private void BackupFlash()
      {
         for( ; ; )
         {
            Status.SetStatus1( Resources.FirmwareBackup );

            try
            {
               // backup the flash contents
               flashData = Instr.ReadFlash( true, true );
            }
            catch( Exception ex )
            {
               String msg = String.Format( Resources.FirmwareBackupFailed, ex.Message );
               DialogResult rc = Status.ShowMessage( msg, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning );
               if( DialogResult.Abort == rc )
                  throw new Exception( Resources.FirmwareCancelled );
               if( DialogResult.Ignore == rc )
               {
                  flashData = null;
                  break;
               }
               continue;
            }
            break;
         }
      }

      /// <summary>
      /// Does nothing when the backup was skipped or ignored.
      /// </summary>
      private void RestoreFlash()
      {
         if( null != flashData )
         {
            Status.SetStatus1( Resources.FirmwareRestore );
            Instr.WriteFlash( flashData );
         }
      }

      /// <summary>
      /// Applies at most one entry: the first in order that passes the Idax206 and serial-range
      /// checks is written, then the method returns.
      /// </summary>
      private void UpdateCalData( FirmwareFile file )
      {
         Status.SetStatus1( "Updating calibration data..." );

         foreach( FirmwareFileCaldata cd in file.CalData )
         {
            if( cd.Idax206 && !Instr.GetIdax206() )
               continue;

            XmlDocument currCaldata = Instr.CalibrationDoc;
            // serial stays null when SerialNr is missing or not an integer. Comparisons with a
            // null int? are false, so both range checks pass and the entry applies.
            int? serial = null;
            try
            {
               serial = Int32.Parse(
                  currCaldata.DocumentElement.SelectSingleNode( "N[@n='System']/V[@n='SerialNr']" ).InnerText,
                  NumberStyles.Integer, CultureInfo.InvariantCulture );
            }
            catch( Exception )
            {
            }

            // Unparseable bounds open the range. For SerialMin "100" and an unparseable SerialMax,
            // nMin is 100 and nMax is Int32.MaxValue, so serial 50 is skipped and 150 matches.
            int nMin;
            try
            {
               nMin = Int32.Parse( cd.SerialMin, NumberStyles.Integer, CultureInfo.InvariantCulture );
            }
            catch( Exception )
            {
               nMin = 0;
            }
            int nMax;
            try
            {
               nMax = Int32.Parse( cd.SerialMax, NumberStyles.Integer, CultureInfo.InvariantCulture );
            }
            catch( Exception )
            {
               nMax = Int32.MaxValue;
            }
            if( serial < nMin )
               continue;
            if( serial > nMax )
               continue;

            XmlDocument newCaldata = new XmlDocument();
            newCaldata.XmlResolver = null;
            cd.CalStream.Position = 0;
            // Overwrite replaces the calibration with the entry's document. Otherwise XmlMerge
            // merges the entry into the current CalibrationDoc.
            if( cd.Overwrite )
            {
               newCaldata.Load( cd.CalStream );
            }
            else
            {
               XmlDocument cdDoc = new XmlDocument();
               cdDoc.XmlResolver = null;
               cdDoc.Load( cd.CalStream );
               newCaldata = XmlMerge.Merge( currCaldata, cdDoc, true );
            }

            Instr.WriteCalibrationData( newCaldata, DateTime.Now );
            return;
         }
      }
   }
}
