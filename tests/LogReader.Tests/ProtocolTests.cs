/*
 * Round-trips GeneralProtocolModel traffic in both directions. One model queues units,
 * getPackResult turns them into a frame, and a fresh model's analysisData parses that frame back
 * into units, each with a Code and Data. Requests go from the app side to the box side, and
 * replies go back through the app side's decoders into versions, strings, times, log packs and
 * success flags. The export test also decodes a log record with LogDataModel, checks how
 * SaveToCSVViewModel counts records, and runs its private day-log reader over temporary files.
 * Broken frames must be refused and must leave no units behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using LogReader.Models;
using LogReader.ViewModels;
using Xunit;
using Code = LogReader.Data.GeneralProtocolData.Code;

namespace LogReader.Tests
{
    /// <summary>
    /// GeneralProtocolModel through GenProt, as MainWindow packs its requests and reads the box's replies.
    /// The box's side is packed with the same model.
    /// </summary>
    public class ProtocolTests
    {
        /// <summary>
        /// The range travels as whole seconds since 1970, so it has to come back from the decoders
        /// exactly equal.
        /// </summary>
        static readonly DateTime Start = new DateTime(2026, 11, 1, 8, 0, 0);
        static readonly DateTime End = new DateTime(2026, 12, 1, 17, 30, 5);

        /// <summary>
        /// TotalSeconds is truncated to a uint, and BitConverter lays it out in the machine's byte
        /// order in four bytes.
        /// </summary>
        static byte[] seconds(DateTime _time) => BitConverter.GetBytes((uint)(_time - new DateTime(1970, 1, 1)).TotalSeconds);

        /// <summary>
        /// Codes are returned in parse order, so the assertions also check that queue order
        /// survives a round trip.
        /// </summary>
        static Code[] codes(GeneralProtocolModel _model) => _model.getAnalysisResult().Select(unit => unit.Code).ToArray();

        static GeneralProtocolModel read(GeneralProtocolModel _sender)
        {
            GeneralProtocolModel receiver = new GeneralProtocolModel();
            // A refused frame fails the test here, before any unit is inspected.
            Assert.True(receiver.analysisData(_sender.getPackResult()));
            return receiver;
        }

        /// <summary>time, inside, ambient, setting, upper, lower (0.1 degC), error code, lid</summary>
        static byte[] record(DateTime _time, short _inside, byte _error, byte _lid) =>
            seconds(_time).Concat(new short[] { _inside, 251, 40, 80, 20 }.SelectMany(BitConverter.GetBytes)).Concat(new[] { _error, _lid }).ToArray();

        [Fact]
        public void ConnectionInfoRequestAndReply()
        {
            GeneralProtocolModel app = new GeneralProtocolModel();
            // The three requests are queued without data, and the box must see them in this same
            // order.
            app.getVersion();
            app.getSerialNumberAdd2Pack();
            app.getLogTimeRangeAdd2Pack();
            GeneralProtocolModel box = read(app);
            Assert.Equal(new[] { Code.GetVersion, Code.GetSerialNumber, Code.GetLogTimeRange }, codes(box));

            // The NUL splits the version reply into its two parts, so returnVersion yields "1.02"
            // and "T2.10".
            box.addPack(Code.ReturnVersion, Encoding.UTF8.GetBytes("1.02\0T2.10"));
            box.addPack(Code.ReturnSerialNumber, Encoding.UTF8.GetBytes("EV0012345"));
            box.addPack(Code.ReturnDeviceName, Encoding.UTF8.GetBytes("EVRAVAN-ONE"));
            // Eight bytes: start seconds followed by end seconds, which returnLogTimeRangeFDA
            // converts back to the two DateTimes.
            box.addPack(Code.ReturnLogTimeRange, seconds(Start).Concat(seconds(End)).ToArray());
            GeneralProtocolModel reply = read(box);
            var units = reply.getAnalysisResult();
            Assert.Equal(new[] { Code.ReturnVersion, Code.ReturnSerialNumber, Code.ReturnDeviceName, Code.ReturnLogTimeRange }, codes(reply));
            Assert.Equal(new[] { "1.02", "T2.10" }, reply.returnVersion(units[0].Data));
            Assert.Equal("EV0012345", reply.returnSerialNumberFDA(units[1].Data));
            Assert.Equal("EVRAVAN-ONE", reply.returnDeviceName(units[2].Data));
            Assert.Equal(new[] { Start, End }, reply.returnLogTimeRangeFDA(units[3].Data));
        }

        [Fact]
        public void ExportRequestsAndLogDataReplyInTwoPacks()
        {
            GeneralProtocolModel app = new GeneralProtocolModel();
            app.setTimeRangeForLogDataAdd2Pack(Start, End);
            // 300 is sent as a four-byte little-endian value, 0x2C 0x01 0 0, followed by 252 as a
            // single byte, which gives the five bytes asserted below.
            app.getNextLogDataAdd2Pack(300, 252);
            GeneralProtocolModel box = read(app);
            var requests = box.getAnalysisResult();
            Assert.Equal(new[] { Code.SetTimeRangeForLogData, Code.GetNextLogData }, codes(box));
            Assert.Equal(seconds(Start).Concat(seconds(End)), requests[0].Data);
            Assert.Equal(new byte[] { 0x2C, 0x01, 0, 0, 252 }, requests[1].Data);

            // the reply to one getNextLogData: 3 records in 2 packs, the second pack first
            byte[] header(byte _packindex, byte _num) => BitConverter.GetBytes(300u).Concat(new byte[] { 2, _packindex, _num }).ToArray();
            // The size reply announces the 3 records that the two packs carry between them.
            box.addPack(Code.ReturnLogDataSize, BitConverter.GetBytes(3u));
            // Each pack carries index 300, a count of 2 packs, its own pack index and its record
            // count, so queuing pack 1 before pack 0 still decodes correctly.
            box.addPack(Code.ReturnLogData, header(1, 1).Concat(record(Start.AddMinutes(2), 52, 0, 0)).ToArray());
            box.addPack(Code.ReturnLogData, header(0, 2).Concat(record(Start, 48, 0, 0)).Concat(record(Start.AddMinutes(1), -205, 3, 1)).ToArray());
            GeneralProtocolModel reply = read(box);
            var units = reply.getAnalysisResult();
            Assert.Equal(3u, reply.returnLogDataSizeFDA(units[0].Data));
            // units[1] holds the pack queued first, which is pack index 1.
            GeneralProtocolModel.LogData second = reply.returnLogDataFDA(units[1].Data);
            GeneralProtocolModel.LogData first = reply.returnLogDataFDA(units[2].Data);
            Assert.Equal((300u, (byte)2, (byte)0, (byte)2), (first.Index, first.PackNum, first.PackIndex, first.Num));
            Assert.Equal((300u, (byte)2, (byte)1, (byte)1), (second.Index, second.PackNum, second.PackIndex, second.Num));

            // With these arguments the model decodes the second record of the first pack's data:
            // the time one minute after Start, -205 read as -20.5 degC, error code 3 and lid byte
            // 1 read as open.
            LogDataModel log = new LogDataModel(first.Data, LogDataModel.DataFormatSize, LogDataModel.DataFormatSize);
            Assert.Equal(Start.AddMinutes(1), log.FormatTime);
            Assert.Equal(new[] { -20.5, 25.1, 4.0, 8.0, 2.0 }, new[] { log.BoxInsideTemperature, log.OutsideTemperature, log.TargetTemperature, log.UplimitTemperature, log.DownlimitTemperature });
            Assert.Equal((byte)3, log.ErrorCode);
            Assert.True(log.LidOpen);

            SaveToCSVViewModel csv = new SaveToCSVViewModel(Start, End);
            // The test calls CheckExcute before the first add.
            csv.CheckExcute();
            // add returns the number of records newly taken in: 2, then 1, then 0 when the first
            // pack is added again.
            Assert.Equal(2, csv.add(first.Data));
            Assert.Equal(1, csv.add(second.Data));
            Assert.Equal(0, csv.add(first.Data));

            // the same range from the box's day log files: nothing of the day after the end day
            DateTime day = Start.Date, end = Start.AddDays(1).AddHours(9);
            // The trailing separator is needed because every path below is built by string
            // concatenation.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder + "Log\\");
            // Three day files are written, each named by its date, with records at 09:00 and
            // 19:00.
            foreach (int i in new[] { 0, 1, 2 })
            {
                byte[] dayLog = new[] { 9, 19 }.SelectMany(hour => record(day.AddDays(i).AddHours(hour), 48, 0, 0)).ToArray();
                File.WriteAllBytes(folder + "Log\\" + day.AddDays(i).ToString("yyyyMMdd") + ".log", dayLog);
            }
            // The private reader is called with the output path, the source folder, the start and
            // the end.
            typeof(SaveToCSVViewModel).GetMethod("readLogToSave", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new SaveToCSVViewModel(Start, end), new object[] { folder + "out.csv", folder, Start, end });
            // Data rows follow the header line that starts with "No.", and their second column is
            // the record time formatted with "G".
            string[] rows = File.ReadAllLines(folder + "out.csv").SkipWhile(line => !line.StartsWith("No.")).Skip(1).Select(line => line.Split(',')[1]).ToArray();
            Assert.Equal(new[] { day.AddHours(9), day.AddHours(19), day.AddDays(1).AddHours(9) }.Select(time => time.ToString("G")), rows);
            // The folder is removed only when every assertion above has passed.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ResetPasswordAndDeleteRequestsAndReplies()
        {
            GeneralProtocolModel app = new GeneralProtocolModel();
            app.initialSystem();
            app.resetPassword();
            app.deleteLogData();
            app.setEndLogDataReadAdd2Pack();
            // The four requests must come back in the order they were queued.
            Assert.Equal(new[] { Code.InitialSystem, Code.ResetPassword, Code.DeleteLogData, Code.SetEndLogDataRead }, codes(read(app)));

            // The success checks below need failed, 0x00, to differ from Error.Ok.
            byte[] ok = { (byte)LogReader.Data.GeneralProtocolData.Error.Ok };
            byte[] failed = { 0x00 };
            GeneralProtocolModel box = new GeneralProtocolModel();
            box.addPack(Code.ResponeIntial, ok);
            box.addPack(Code.ResponeResetPassword, ok);
            box.addPack(Code.ResponeDeleteLogData, failed);
            box.addPack(Code.ResponeELDG, ok);
            GeneralProtocolModel reply = read(box);
            var units = reply.getAnalysisResult();
            Assert.Equal(new[] { Code.ResponeIntial, Code.ResponeResetPassword, Code.ResponeDeleteLogData, Code.ResponeELDG }, codes(reply));
            // Each decoder judges only its data byte, never the unit's code, as the direct calls
            // with ok and failed below show.
            Assert.True(reply.responeResetPasswordFDA(units[1].Data));
            Assert.False(reply.responeDeleteLogDataFDA(units[2].Data));
            Assert.True(reply.responeELDG(units[3].Data));
            Assert.False(reply.responeResetPasswordFDA(failed));
            Assert.True(reply.responeDeleteLogDataFDA(ok));
            Assert.False(reply.responeELDG(failed));
            // Only Error.Ok counts as success, so a VersionInconsistency byte also reads as false.
            Assert.False(reply.responeResetPasswordFDA(new[] { (byte)LogReader.Data.GeneralProtocolData.Error.VersionInconsistency }));
        }

        [Theory]
        [InlineData(new byte[] { 0x03, 0x02, 0x01, 0x5A })]             // two units announced, the frame ends after one
        [InlineData(new byte[] { 0x03, 0x01, 0x05, 0x1A, 0x41, 0x42 })] // a unit of 5 bytes with 3 left in the frame
        [InlineData(new byte[] { 0x30, 0x01, 0x01, 0x5A })]             // unknown version
        [InlineData(new byte[] { 0x03, 0x01, 0x01, 0x50 })]             // unknown code
        public void BrokenFramesAreRefused(byte[] _frame)
        {
            GeneralProtocolModel model = new GeneralProtocolModel();
            // Besides being refused, a broken frame must leave the parse result empty, so a frame
            // read only in part yields no units.
            Assert.False(model.analysisData(_frame));
            Assert.Empty(model.getAnalysisResult());
        }
    }
}
