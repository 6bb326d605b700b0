/*
 * Tests the features of a device's remote feature map against the producer. It covers reading and
 * writing each feature type, range, step and access checks, formatted values by representation,
 * descriptive metadata, the category, selector and dependency links, and change callbacks. The
 * last test builds custom features directly, with no device behind them. Each test opens its own
 * System and device, so values start from the producer's defaults, such as Width 640, ExposureTime
 * 5000.0 and PixelFormat Mono8.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace EvvoVik.Tests
{
    public class FeatureTests
    {
        /// <summary>
        /// Looks a feature up by name and casts it. A wrong type throws InvalidCastException, and
        /// an unknown name gives null, because the indexer returns null.
        /// </summary>
        private static T Remote<T>(Device device, string name) where T : BaseFeature
        {
            return (T)device.RemoteFeatureMap[name];
        }

        [Fact]
        public void EveryFeatureTypeReadsAndWritesThroughThePorts()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                var width = Remote<IntegerFeature>(device, "Width");
                Assert.True(width.SetValue(320));
                Assert.Equal(320, width.Value);
                // WidthReg reads back the same 320, and Width is among WidthReg's depending
                // features.
                Assert.Equal(320, Remote<IntegerFeature>(device, "WidthReg").Value);
                Assert.True(Remote<FloatFeature>(device, "ExposureTime").SetValue(1250.5));
                Assert.Equal(1250.5, Remote<FloatFeature>(device, "ExposureTime").Value);
                Assert.Equal(100.0, Remote<FloatFeature>(device, "AcquisitionFrameRate").Value);
                var pixelFormat = Remote<EnumerationFeature>(device, "PixelFormat");
                Assert.Equal(new[] { "Mono8", "Mono16", "RGB8" }, pixelFormat.EnumValues);
                Assert.True(pixelFormat.SetValue("Mono16"));
                Assert.Equal("Mono16", pixelFormat.Value);
                // PayloadSize follows the format: 320 wide by 480 high at 2 bytes per Mono16 pixel
                // gives 307200.
                Assert.Equal(320 * 480 * 2, Remote<IntegerFeature>(device, "PayloadSize").Value);
                var reverse = Remote<BooleanFeature>(device, "ReverseX");
                Assert.True(reverse.SetValue(true));
                Assert.True(reverse.Value);
                var user = Remote<StringFeature>(device, "DeviceUserID");
                Assert.True(user.SetValue("Bench"));
                Assert.Equal("Bench", user.Value);
                Assert.Equal("EvvoVik", Remote<StringFeature>(device, "DeviceVendorName").Value);
                Assert.True(Remote<CommandFeature>(device, "AcquisitionStop").Execute());
                // Root's children include the ImageFormatControl category.
                Assert.Contains("ImageFormatControl", device.RemoteFeatureMap["Root"].Children.Select(c => c.Name));
            }
        }

        [Fact]
        public void WritesOutOfRangeOrToReadOnlyFeaturesFailAndKeepTheValue()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                var width = Remote<IntegerFeature>(device, "Width");
                Assert.Equal(16, width.Minimum);
                Assert.Equal(1024, width.Maximum);
                Assert.Equal(8, width.Increment);
                // Width accepts 16 to 1024 in steps of 8. 2048 is above the maximum, 8 is below
                // the minimum, and 321 is not a multiple of 8. Each refused write returns false
                // and leaves the default 640.
                Assert.False(width.SetValue(2048));
                Assert.False(width.SetValue(8));
                Assert.False(width.SetValue(321));
                Assert.Equal(640, width.Value);

                var exposure = Remote<FloatFeature>(device, "ExposureTime");
                Assert.Equal(10.0, exposure.Minimum);
                Assert.Equal(1000000.0, exposure.Maximum);
                // 1.0 is below the 10.0 minimum, so the write fails and the default 5000.0 stays.
                Assert.False(exposure.SetValue(1.0));
                Assert.Equal(5000.0, exposure.Value);

                var model = Remote<StringFeature>(device, "DeviceModelName");
                Assert.Equal(FeatureAccessModeInfo.ReadOnly, model.AccessMode);
                Assert.True(model.IsReadable);
                Assert.False(model.IsWriteable);
                Assert.False(model.SetValue("Other"));
                Assert.Equal("SimCam GEV", model.Value);
                // AcquisitionFrameRate refuses 50.0 even though it reads 100.0. DeviceUserID
                // refuses a 17-character value, where the 5-character Bench was accepted.
                // PixelFormat refuses Mono12, which is not among its entries.
                Assert.False(Remote<FloatFeature>(device, "AcquisitionFrameRate").SetValue(50.0));
                Assert.False(Remote<StringFeature>(device, "DeviceUserID").SetValue("seventeen chars!!"));
                Assert.False(Remote<EnumerationFeature>(device, "PixelFormat").SetValue("Mono12"));
                Assert.Equal("Mono8", Remote<EnumerationFeature>(device, "PixelFormat").Value);
            }
        }

        [Fact]
        public void FormattedValuesFollowTheRepresentation()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                var address = Remote<IntegerFeature>(device, "GevCurrentIPAddress");
                Assert.Equal(FeatureRepresentationInfo.IPV4Address, address.Representation);
                Assert.Equal("192.168.1.10", address.FormattedValue);
                Assert.True(address.SetFormattedValue("10.0.0.2"));
                Assert.Equal(0x0A000002, address.Value);
                Assert.Equal("0x30531A2B3C", Remote<IntegerFeature>(device, "GevMACAddress").FormattedValue);
                var pattern = Remote<IntegerFeature>(device, "TestPattern");
                // TestPattern takes hex with the 0x prefix. Without the prefix, SetFormattedValue
                // throws ArgumentException rather than returning false. Height gives no formatted
                // value at all, so it returns null.
                Assert.True(pattern.SetFormattedValue("0xFF"));
                Assert.Equal("0xFF", pattern.FormattedValue);
                Assert.Throws<global::System.ArgumentException>(() => pattern.SetFormattedValue("FF"));
                Assert.Null(Remote<IntegerFeature>(device, "Height").FormattedValue);
            }
        }

        [Fact]
        public void FeaturesDescribeThemselves()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                BaseFeature width = device.RemoteFeatureMap["Width"];
                Assert.Equal("Width", width.Name);
                Assert.Equal("Image Width", width.DisplayName);
                Assert.Equal("Width of the image", width.Description);
                Assert.Equal("Image width", width.ToolTip);
                Assert.Equal("px", width.Unit);
                Assert.True(width.HasUnit);
                Assert.False(device.RemoteFeatureMap["TestPattern"].HasUnit);
                // Visibility runs from Beginner for Width, through Expert for DeviceTemperature,
                // to Invisible for the WidthReg register.
                Assert.Equal(FeatureVisibilityInfo.Beginner, width.Visibility);
                Assert.Equal(FeatureVisibilityInfo.Expert, device.RemoteFeatureMap["DeviceTemperature"].Visibility);
                Assert.Equal(FeatureVisibilityInfo.Invisible, device.RemoteFeatureMap["WidthReg"].Visibility);
                Assert.Equal(FeatureAccessModeInfo.ReadWrite, width.AccessMode);
                Assert.True(width.IsAvailable && width.IsImplemented && width.IsReadable && width.IsWriteable);
                Assert.False(width.IsSelector);
                Assert.False(width.IsLocked);
                // Contains and the indexer agree: an unknown name gives false and a null feature,
                // not an exception.
                Assert.True(device.RemoteFeatureMap.Contains("PayloadSize"));
                Assert.False(device.RemoteFeatureMap.Contains("NoSuchFeature"));
                Assert.Null(device.RemoteFeatureMap["NoSuchFeature"]);
            }
        }

        [Fact]
        public void FeaturesAreLinkedIntoATreeFromRoot()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                FeatureMap map = device.RemoteFeatureMap;
                // Links run both ways. ImageFormatControl is a category under Root, Width is one
                // of its children, and Width lists it among its parents.
                BaseFeature format = map["ImageFormatControl"];
                Assert.IsType<CategoryFeature>(format);
                Assert.Contains(format, map["Root"].Children);
                Assert.Contains(map["Width"], format.Children);
                Assert.Contains(format, map["Width"].Parents);
                Assert.Equal(new[] { "Mono8", "Mono16", "RGB8" }, map["PixelFormat"].EnumNodes.Select(e => e.EnumEntryName));
                // PayloadSize is among Width's depending features, and Width is among WidthReg's.
                Assert.Contains(map["PayloadSize"], map["Width"].DependingFeatures);
                Assert.Contains(map["Width"], map["WidthReg"].DependingFeatures);
                // GainSelector and Gain link both ways, and each lists exactly the other.
                Assert.True(map["GainSelector"].IsSelector);
                Assert.Equal(new[] { map["Gain"] }, map["GainSelector"].SelectedFeatures);
                Assert.Equal(new[] { map["GainSelector"] }, map["Gain"].SelectingFeatures);
            }
        }

        [Fact]
        public void TheSelectorSelectsTheRegisterOfItsFeature()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                var selector = Remote<EnumerationFeature>(device, "GainSelector");
                var gain = Remote<IntegerFeature>(device, "Gain");
                // Each selector entry has its own Gain value. The 7 written under DigitalAll reads
                // as 0 under AnalogAll and comes back when DigitalAll is selected again.
                Assert.True(selector.SetValue("DigitalAll"));
                Assert.True(gain.SetValue(7));
                Assert.True(selector.SetValue("AnalogAll"));
                Assert.Equal(0, gain.Value);
                Assert.True(selector.SetValue("DigitalAll"));
                Assert.Equal(7, gain.Value);
            }
        }

        [Fact]
        public void CallbacksFireOnChangeUntilUnregistered()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                FeatureMap map = device.RemoteFeatureMap;
                int payloadChanges = 0, widthChanges = 0;
                map["PayloadSize"].RegisterCallback(() => payloadChanges++);
                map["Width"].RegisterCallback(() => widthChanges++);
                // Writing Width fires its own callback and, through the dependency, PayloadSize's
                // callback too. Invalidate on Width fires both again, so each count reaches 2.
                Assert.True(((IntegerFeature)map["Width"]).SetValue(512));
                Assert.Equal(1, payloadChanges);
                Assert.Equal(1, widthChanges);
                map["Width"].Invalidate();
                Assert.Equal(2, widthChanges);
                Assert.Equal(2, payloadChanges);

                // With PayloadSize's callback removed, only Width's count moves. VerifyOnAccess on
                // Width must not stop the write of 256 from succeeding and firing one callback.
                map["PayloadSize"].UnregisterCallback();
                map["Width"].VerifyOnAccess = true;
                Assert.True(((IntegerFeature)map["Width"]).SetValue(256));
                Assert.Equal(256, ((IntegerFeature)map["Width"]).Value);
                Assert.Equal(2, payloadChanges);
                Assert.Equal(3, widthChanges);
            }
        }

        [Fact]
        public void CustomFeaturesKeepTheirValuesAndHonourTheAccessMode()
        {
            var parents = new List<BaseFeature>();
            // Built by hand with no device behind it. The value is kept in the object, the final
            // argument 10 reads back as Maximum, and IsCustomFeature is true.
            var writable = new IntegerFeature("d", "Gain", "", false, FeatureAccessModeInfo.ReadWrite, false, "Gain", parents, "t", "", FeatureVisibilityInfo.Beginner, FeatureRepresentationInfo.Linear, 1, 0, 10);
            Assert.True(writable.SetValue(4));
            Assert.Equal(4, writable.Value);
            Assert.Equal(10, writable.Maximum);
            Assert.True(writable.IsCustomFeature);

            var readOnly = new FloatFeature("d", "Gamma", "", true, FeatureAccessModeInfo.ReadOnly, false, "Gamma", parents, "t", "x", FeatureVisibilityInfo.Guru, FeatureRepresentationInfo.Linear, 0.1, 0, 4);
            // The ReadOnly access mode refuses the write, so the value stays at 0.0.
            Assert.False(readOnly.SetValue(1.5));
            Assert.Equal(0.0, readOnly.Value);
            Assert.Equal("x", readOnly.Unit);
            // A WriteOnly boolean still accepts a write.
            Assert.True(new BooleanFeature("d", "On", "", false, FeatureAccessModeInfo.WriteOnly, false, "On", parents, "t", "", FeatureVisibilityInfo.Beginner, FeatureRepresentationInfo.Boolean).SetValue(true));
            var text = new StringFeature("d", "Name", "", false, FeatureAccessModeInfo.ReadWrite, false, "Name", parents, "t", "", FeatureVisibilityInfo.Beginner, FeatureRepresentationInfo.Linear);
            Assert.True(text.SetValue("cam"));
            Assert.Equal("cam", text.Value);

            // The two entries give the enumeration's EnumValues A and B, in list order.
            var entries = new List<BaseFeature>
            {
                new InvalidFeature("", "A", "A", false, FeatureAccessModeInfo.ReadOnly, false, "EntryA", parents, "", "", FeatureVisibilityInfo.Beginner, FeatureRepresentationInfo.Linear),
                new InvalidFeature("", "B", "B", false, FeatureAccessModeInfo.ReadOnly, false, "EntryB", parents, "", "", FeatureVisibilityInfo.Beginner, FeatureRepresentationInfo.Linear)
            };
            var mode = new EnumerationFeature("d", "Mode", "", false, FeatureAccessModeInfo.ReadWrite, false, "Mode", parents, "t", "", FeatureVisibilityInfo.Beginner, FeatureRepresentationInfo.Linear, entries);
            Assert.Equal(new[] { "A", "B" }, mode.EnumValues);
            Assert.True(mode.SetValue("B"));
            // C is not an entry, so the write fails and B stays.
            Assert.False(mode.SetValue("C"));
            Assert.Equal("B", mode.Value);
            // The category is passed true where the other features pass false, and it reports
            // IsLocked. The entries list passed to it becomes its Parents.
            var category = new CategoryFeature("d", "Cat", "", false, FeatureAccessModeInfo.ReadOnly, true, "Cat", entries, "t", "", FeatureVisibilityInfo.Expert, FeatureRepresentationInfo.Linear);
            Assert.True(category.IsLocked);
            Assert.Equal(entries, category.Parents);
        }
    }
}
