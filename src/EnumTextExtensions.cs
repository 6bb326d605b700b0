/// <summary>
/// Turns values of many enum types into display text, with one extension method per enum type, so
/// callers can write value.ToStatusText() and similar. Each method switches over the enum's named
/// cases and returns the text that StringDecoder.Decode yields for a fixed numeric argument tied to
/// that case. A value that matches no case, such as an integer cast to the enum, falls through to a
/// fallback where string.Format inserts the value's integer into a decoded format text. The methods
/// share no state and need no call order. Every call invokes Decode again rather than reading
/// stored text.
/// </summary>
static class EnumTextExtensions {
	/// <summary>
	/// Maps an error code to text through 23 named cases. Unlike the other methods here, this
	/// switch has no default branch. An unmatched value therefore leaves the switch and passes
	/// through the two steps below, which give zero its own text before the generic fallback.
	/// </summary>
	public static string ToStatusText(this ErrorCode value) {
		switch (value) {
		case ErrorCode.Error: return StringDecoder.Decode("", 57890);
		case ErrorCode.NotInitialized: return StringDecoder.Decode("", 60484);
		case ErrorCode.NotImplemented: return StringDecoder.Decode("", 60666);
		case ErrorCode.ResourceInUse: return StringDecoder.Decode("", 62970);
		case ErrorCode.AccessDenied: return StringDecoder.Decode("", 62756);
		case ErrorCode.InvalidHandle: return StringDecoder.Decode("", 62626);
		case ErrorCode.InvalidId: return StringDecoder.Decode("", 57357);
		case ErrorCode.NoData: return StringDecoder.Decode("", 63272);
		case ErrorCode.InvalidParameter: return StringDecoder.Decode("", 58613);
		case ErrorCode.Io: return StringDecoder.Decode("", 60959);
		case ErrorCode.Timeout: return StringDecoder.Decode("", 58866);
		case ErrorCode.Abort: return StringDecoder.Decode("", 60314);
		case ErrorCode.InvalidBuffer: return StringDecoder.Decode("", 58439);
		case ErrorCode.NotAvailable: return StringDecoder.Decode("", 61466);
		case ErrorCode.InvalidAddress: return StringDecoder.Decode("", 57702);
		case ErrorCode.BufferTooSmall: return StringDecoder.Decode("", 60474);
		case ErrorCode.InvalidIndex: return StringDecoder.Decode("", 63146);
		case ErrorCode.ParsingChunkData: return StringDecoder.Decode("", 62121);
		case ErrorCode.InvalidValue: return StringDecoder.Decode("", 57961);
		case ErrorCode.ResourceExhausted: return StringDecoder.Decode("", 57955);
		case ErrorCode.OutOfMemory: return StringDecoder.Decode("", 63095);
		case ErrorCode.Busy: return StringDecoder.Decode("", 61801);
		case ErrorCode.Ambiguous: return StringDecoder.Decode("", 60120);
		}
		// This point is reached only when the value matched none of the 23 cases. A zero value
		// then returns its own fixed text, so zero never reaches string.Format in this method,
		// whether or not a named case has that value.
		if (value == 0) {
			return StringDecoder.Decode("", 60447);
		}
		// Any other unmatched value is cast to int and passed as the only format argument, so the
		// decoded format text may refer only to index {0}. string.Format throws FormatException if
		// the format names a higher index. For example, a value whose integer is 42, if 42 matches
		// no case, yields the format text with 42 inserted.
		return string.Format(StringDecoder.Decode("", 60359), (int)value);
	}
	/// <summary>
	/// Gives each of the 15 named AccessMode cases its own decoded text. A member added to the enum
	/// without a matching case here lands in the default branch and is shown only by its integer.
	/// </summary>
	public static string ToDataTypeText(this AccessMode value) {
		switch (value) {
		case AccessMode.Value1: return StringDecoder.Decode("", 60079);
		case AccessMode.Value2: return StringDecoder.Decode("", 57881);
		case AccessMode.Value3: return StringDecoder.Decode("", 61420);
		case AccessMode.Value4: return StringDecoder.Decode("", 60248);
		case AccessMode.Value5: return StringDecoder.Decode("", 58096);
		case AccessMode.Value6: return StringDecoder.Decode("", 61941);
		case AccessMode.Value7: return StringDecoder.Decode("", 57410);
		case AccessMode.Value8: return StringDecoder.Decode("", 59907);
		case AccessMode.Value9: return StringDecoder.Decode("", 61502);
		case AccessMode.Value10: return StringDecoder.Decode("", 62437);
		case AccessMode.Value11: return StringDecoder.Decode("", 63075);
		case AccessMode.Value12: return StringDecoder.Decode("", 58712);
		case AccessMode.Value13: return StringDecoder.Decode("", 62207);
		case AccessMode.Value14: return StringDecoder.Decode("", 63377);
		case AccessMode.Value15: return StringDecoder.Decode("", 63218);
		// Unmatched values print their integer through the decoded format, so an unknown mode
		// still produces text instead of an empty result.
		default:
			return string.Format(StringDecoder.Decode("", 57373), (int)value);
		}
	}
	/// <summary>
	/// Labels the 12 named InfoCommand2 cases. An unmatched value reaches the default, which
	/// formats its integer. For example, (InfoCommand2)99, if 99 matches no case, comes back as the
	/// format text with 99 in it.
	/// </summary>
	public static string ToTLInfoText(this InfoCommand2 value) {
		switch (value) {
		case InfoCommand2.Value1: return StringDecoder.Decode("", 57922);
		case InfoCommand2.Value2: return StringDecoder.Decode("", 57856);
		case InfoCommand2.Value3: return StringDecoder.Decode("", 60698);
		case InfoCommand2.Value4: return StringDecoder.Decode("", 57915);
		case InfoCommand2.Value5: return StringDecoder.Decode("", 63722);
		case InfoCommand2.Value6: return StringDecoder.Decode("", 58766);
		case InfoCommand2.Value7: return StringDecoder.Decode("", 58557);
		case InfoCommand2.Value8: return StringDecoder.Decode("", 58674);
		case InfoCommand2.Value9: return StringDecoder.Decode("", 59844);
		case InfoCommand2.Value10: return StringDecoder.Decode("", 63453);
		case InfoCommand2.Value11: return StringDecoder.Decode("", 60304);
		case InfoCommand2.Value12: return StringDecoder.Decode("", 63561);
		default:
			return string.Format(StringDecoder.Decode("", 60678), (int)value);
		}
	}
	/// <summary>
	/// Labels the 14 named Level cases. Each case returns straight from the switch, so the order of
	/// the cases has no effect on the result. Only the matched value decides which Decode argument
	/// is used.
	/// </summary>
	public static string ToPortInfoText(this Level value) {
		switch (value) {
		case Level.Value1: return StringDecoder.Decode("", 59461);
		case Level.Value2: return StringDecoder.Decode("", 63166);
		case Level.Value3: return StringDecoder.Decode("", 60761);
		case Level.Value4: return StringDecoder.Decode("", 62711);
		case Level.Value5: return StringDecoder.Decode("", 62679);
		case Level.Value6: return StringDecoder.Decode("", 61038);
		case Level.Value7: return StringDecoder.Decode("", 62659);
		case Level.Value8: return StringDecoder.Decode("", 61098);
		case Level.Value9: return StringDecoder.Decode("", 58468);
		case Level.Value10: return StringDecoder.Decode("", 61847);
		case Level.Value11: return StringDecoder.Decode("", 63105);
		case Level.Value12: return StringDecoder.Decode("", 62709);
		case Level.Value13: return StringDecoder.Decode("", 61126);
		case Level.Value14: return StringDecoder.Decode("", 58809);
		// This fallback uses its own Decode argument, not one shared with any case above in this
		// method, so the unknown-level text is kept apart from the named labels.
		default:
			return string.Format(StringDecoder.Decode("", 62769), (int)value);
		}
	}
	/// <summary>
	/// Labels the 12 named Phase cases and formats the integer of any other value. The cast to int
	/// happens only in the default branch, so named cases never go through string.Format.
	/// </summary>
	public static string ToUrlInfoText(this Phase value) {
		switch (value) {
		case Phase.Value1: return StringDecoder.Decode("", 58646);
		case Phase.Value2: return StringDecoder.Decode("", 59229);
		case Phase.Value3: return StringDecoder.Decode("", 58416);
		case Phase.Value4: return StringDecoder.Decode("", 61630);
		case Phase.Value5: return StringDecoder.Decode("", 63310);
		case Phase.Value6: return StringDecoder.Decode("", 61703);
		case Phase.Value7: return StringDecoder.Decode("", 62822);
		case Phase.Value8: return StringDecoder.Decode("", 63441);
		case Phase.Value9: return StringDecoder.Decode("", 62859);
		case Phase.Value10: return StringDecoder.Decode("", 57716);
		case Phase.Value11: return StringDecoder.Decode("", 59973);
		case Phase.Value12: return StringDecoder.Decode("", 61727);
		default:
			return string.Format(StringDecoder.Decode("", 57353), (int)value);
		}
	}
	/// <summary>
	/// Labels the six named NodeInvalidate cases, None through Custom. Because None has its own
	/// case, a None value gets its named text and never reaches the integer fallback.
	/// </summary>
	public static string ToEventInfoText(this NodeInvalidate value) {
		switch (value) {
		case NodeInvalidate.None: return StringDecoder.Decode("", 60449);
		case NodeInvalidate.Low: return StringDecoder.Decode("", 60459);
		case NodeInvalidate.Medium: return StringDecoder.Decode("", 62309);
		case NodeInvalidate.High: return StringDecoder.Decode("", 61165);
		case NodeInvalidate.Maximum: return StringDecoder.Decode("", 57510);
		case NodeInvalidate.Custom: return StringDecoder.Decode("", 57366);
		default:
			return string.Format(StringDecoder.Decode("", 58932), (int)value);
		}
	}
	/// <summary>
	/// Labels the four named NodeDeregisterCallback cases. Every other value is written out through
	/// the decoded format with its integer inserted; for example, a value of 7 produces that text
	/// with 7 in it, if 7 matches no case.
	/// </summary>
	public static string ToEventDataInfoText(this NodeDeregisterCallback value) {
		switch (value) {
		case NodeDeregisterCallback.None: return StringDecoder.Decode("", 63113);
		case NodeDeregisterCallback.Enabled: return StringDecoder.Decode("", 59344);
		case NodeDeregisterCallback.Disabled: return StringDecoder.Decode("", 61857);
		case NodeDeregisterCallback.Default: return StringDecoder.Decode("", 59015);
		default:
			return string.Format(StringDecoder.Decode("", 58417), (int)value);
		}
	}
	/// <summary>
	/// Labels the seven named EventType cases. A value that the switch does not know, such as a
	/// member added to the enum without a case here, is still shown by its integer through the
	/// fallback.
	/// </summary>
	public static string ToEventTypeText(this EventType value) {
		switch (value) {
		case EventType.Error: return StringDecoder.Decode("", 61065);
		case EventType.NewBuffer: return StringDecoder.Decode("", 58527);
		case EventType.FeatureInvalidate: return StringDecoder.Decode("", 60019);
		case EventType.FeatureChange: return StringDecoder.Decode("", 60586);
		case EventType.RemoteDevice: return StringDecoder.Decode("", 61451);
		case EventType.Module: return StringDecoder.Decode("", 62958);
		case EventType.CustomId: return StringDecoder.Decode("", 61874);
		default:
			return string.Format(StringDecoder.Decode("", 58337), (int)value);
		}
	}
	/// <summary>
	/// Labels the four named InterfaceInfoCommand cases. A named case returns its decoded text, and
	/// any other value goes through the single-argument format in the default branch.
	/// </summary>
	public static string ToInterfaceInfoText(this InterfaceInfoCommand value) {
		switch (value) {
		case InterfaceInfoCommand.Id: return StringDecoder.Decode("", 60695);
		case InterfaceInfoCommand.DisplayName: return StringDecoder.Decode("", 59664);
		case InterfaceInfoCommand.TLType: return StringDecoder.Decode("", 62391);
		case InterfaceInfoCommand.CustomId: return StringDecoder.Decode("", 58250);
		default:
			return string.Format(StringDecoder.Decode("", 57410), (int)value);
		}
	}
	/// <summary>
	/// Labels the 11 named DeviceInfoCommand cases. To relabel one of them, change only that case's
	/// Decode argument, because no other method in this class reads DeviceInfoCommand values.
	/// </summary>
	public static string ToDeviceInfoText(this DeviceInfoCommand value) {
		switch (value) {
		case DeviceInfoCommand.Value1: return StringDecoder.Decode("", 59543);
		case DeviceInfoCommand.Value2: return StringDecoder.Decode("", 57970);
		case DeviceInfoCommand.Value3: return StringDecoder.Decode("", 60411);
		case DeviceInfoCommand.Value4: return StringDecoder.Decode("", 57996);
		case DeviceInfoCommand.Value5: return StringDecoder.Decode("", 63311);
		case DeviceInfoCommand.Value6: return StringDecoder.Decode("", 63424);
		case DeviceInfoCommand.Value7: return StringDecoder.Decode("", 57421);
		case DeviceInfoCommand.Value8: return StringDecoder.Decode("", 60517);
		case DeviceInfoCommand.Value9: return StringDecoder.Decode("", 59440);
		case DeviceInfoCommand.Value10: return StringDecoder.Decode("", 58428);
		case DeviceInfoCommand.Value11: return StringDecoder.Decode("", 58903);
		default:
			return string.Format(StringDecoder.Decode("", 61629), (int)value);
		}
	}
	/// <summary>
	/// Labels the six named NodeSetValue cases: None, First through Fourth, and Last. Any value
	/// without a case goes to the integer fallback.
	/// </summary>
	public static string ToDeviceAccessText(this NodeSetValue value) {
		switch (value) {
		case NodeSetValue.None: return StringDecoder.Decode("", 58005);
		case NodeSetValue.First: return StringDecoder.Decode("", 60184);
		case NodeSetValue.Second: return StringDecoder.Decode("", 62504);
		case NodeSetValue.Third: return StringDecoder.Decode("", 58614);
		case NodeSetValue.Fourth: return StringDecoder.Decode("", 57997);
		case NodeSetValue.Last: return StringDecoder.Decode("", 58506);
		default:
			return string.Format(StringDecoder.Decode("", 57476), (int)value);
		}
	}
	/// <summary>
	/// Labels the 17 named InfoCommand cases. The integer fallback uses a Decode argument of its
	/// own, separate from the one in ToBufferInfoText's default.
	/// </summary>
	public static string ToStreamInfoText(this InfoCommand value) {
		switch (value) {
		case InfoCommand.Value1: return StringDecoder.Decode("", 59711);
		case InfoCommand.Value2: return StringDecoder.Decode("", 59023);
		case InfoCommand.Value3: return StringDecoder.Decode("", 63728);
		case InfoCommand.Value4: return StringDecoder.Decode("", 59669);
		case InfoCommand.Value5: return StringDecoder.Decode("", 63539);
		case InfoCommand.Value6: return StringDecoder.Decode("", 62103);
		case InfoCommand.Value7: return StringDecoder.Decode("", 61716);
		case InfoCommand.Value8: return StringDecoder.Decode("", 60109);
		case InfoCommand.Value9: return StringDecoder.Decode("", 57432);
		case InfoCommand.Value10: return StringDecoder.Decode("", 58754);
		case InfoCommand.Value11: return StringDecoder.Decode("", 61203);
		case InfoCommand.Value12: return StringDecoder.Decode("", 62717);
		case InfoCommand.Value13: return StringDecoder.Decode("", 63714);
		case InfoCommand.Value14: return StringDecoder.Decode("", 58927);
		case InfoCommand.Value15: return StringDecoder.Decode("", 62996);
		case InfoCommand.Value16: return StringDecoder.Decode("", 57704);
		case InfoCommand.Value17: return StringDecoder.Decode("", 59942);
		default:
			return string.Format(StringDecoder.Decode("", 58180), (int)value);
		}
	}
	/// <summary>
	/// Labels the 13 named Channel cases. A value with no case, for example 20 if 20 matches no
	/// case, returns the fallback format text with that integer in it.
	/// </summary>
	public static string ToPartDataTypeText(this Channel value) {
		switch (value) {
		case Channel.Value1: return StringDecoder.Decode("", 58410);
		case Channel.Value2: return StringDecoder.Decode("", 59176);
		case Channel.Value3: return StringDecoder.Decode("", 58219);
		case Channel.Value4: return StringDecoder.Decode("", 61074);
		case Channel.Value5: return StringDecoder.Decode("", 60184);
		case Channel.Value6: return StringDecoder.Decode("", 58626);
		case Channel.Value7: return StringDecoder.Decode("", 59129);
		case Channel.Value8: return StringDecoder.Decode("", 58769);
		case Channel.Value9: return StringDecoder.Decode("", 63736);
		case Channel.Value10: return StringDecoder.Decode("", 60252);
		case Channel.Value11: return StringDecoder.Decode("", 60555);
		case Channel.Value12: return StringDecoder.Decode("", 61085);
		case Channel.Value13: return StringDecoder.Decode("", 60527);
		default:
			return string.Format(StringDecoder.Decode("", 62731), (int)value);
		}
	}
	/// <summary>
	/// Labels the 33 named InfoCommand3 cases, the longest switch in this class. When adding a
	/// case, keep one case per value, because C# rejects two case labels with the same constant
	/// value at compile time.
	/// </summary>
	public static string ToBufferInfoText(this InfoCommand3 value) {
		switch (value) {
		case InfoCommand3.Value1: return StringDecoder.Decode("", 62692);
		case InfoCommand3.Value2: return StringDecoder.Decode("", 63675);
		case InfoCommand3.Value3: return StringDecoder.Decode("", 62548);
		case InfoCommand3.Value4: return StringDecoder.Decode("", 62327);
		case InfoCommand3.Value5: return StringDecoder.Decode("", 63537);
		case InfoCommand3.Value6: return StringDecoder.Decode("", 58762);
		case InfoCommand3.Value7: return StringDecoder.Decode("", 60417);
		case InfoCommand3.Value8: return StringDecoder.Decode("", 61533);
		case InfoCommand3.Value9: return StringDecoder.Decode("", 58303);
		case InfoCommand3.Value10: return StringDecoder.Decode("", 61632);
		case InfoCommand3.Value11: return StringDecoder.Decode("", 62511);
		case InfoCommand3.Value12: return StringDecoder.Decode("", 57410);
		case InfoCommand3.Value13: return StringDecoder.Decode("", 57530);
		case InfoCommand3.Value14: return StringDecoder.Decode("", 61791);
		case InfoCommand3.Value15: return StringDecoder.Decode("", 61538);
		case InfoCommand3.Value16: return StringDecoder.Decode("", 60522);
		case InfoCommand3.Value17: return StringDecoder.Decode("", 62156);
		case InfoCommand3.Value18: return StringDecoder.Decode("", 58901);
		case InfoCommand3.Value19: return StringDecoder.Decode("", 58032);
		case InfoCommand3.Value20: return StringDecoder.Decode("", 62197);
		case InfoCommand3.Value21: return StringDecoder.Decode("", 58048);
		case InfoCommand3.Value22: return StringDecoder.Decode("", 61795);
		case InfoCommand3.Value23: return StringDecoder.Decode("", 63161);
		case InfoCommand3.Value24: return StringDecoder.Decode("", 60173);
		case InfoCommand3.Value25: return StringDecoder.Decode("", 58067);
		case InfoCommand3.Value26: return StringDecoder.Decode("", 59174);
		case InfoCommand3.Value27: return StringDecoder.Decode("", 63083);
		case InfoCommand3.Value28: return StringDecoder.Decode("", 58629);
		case InfoCommand3.Value29: return StringDecoder.Decode("", 58673);
		case InfoCommand3.Value30: return StringDecoder.Decode("", 59080);
		case InfoCommand3.Value31: return StringDecoder.Decode("", 58324);
		case InfoCommand3.Value32: return StringDecoder.Decode("", 60053);
		case InfoCommand3.Value33: return StringDecoder.Decode("", 58103);
		default:
			return string.Format(StringDecoder.Decode("", 58188), (int)value);
		}
	}
	/// <summary>
	/// Labels the 15 named PartInfoCommand cases and falls back to the value's integer for anything
	/// else. No range check is made before the explicit cast, so the raw integer goes into the
	/// format whatever its sign.
	/// </summary>
	public static string ToBufferPartInfoText(this PartInfoCommand value) {
		switch (value) {
		case PartInfoCommand.Value1: return StringDecoder.Decode("", 58610);
		case PartInfoCommand.Value2: return StringDecoder.Decode("", 60396);
		case PartInfoCommand.Value3: return StringDecoder.Decode("", 58230);
		case PartInfoCommand.Value4: return StringDecoder.Decode("", 59382);
		case PartInfoCommand.Value5: return StringDecoder.Decode("", 58421);
		case PartInfoCommand.Value6: return StringDecoder.Decode("", 59562);
		case PartInfoCommand.Value7: return StringDecoder.Decode("", 58223);
		case PartInfoCommand.Value8: return StringDecoder.Decode("", 61832);
		case PartInfoCommand.Value9: return StringDecoder.Decode("", 61830);
		case PartInfoCommand.Value10: return StringDecoder.Decode("", 57699);
		case PartInfoCommand.Value11: return StringDecoder.Decode("", 61398);
		case PartInfoCommand.Value12: return StringDecoder.Decode("", 63357);
		case PartInfoCommand.Value13: return StringDecoder.Decode("", 62006);
		case PartInfoCommand.Value14: return StringDecoder.Decode("", 62412);
		case PartInfoCommand.Value15: return StringDecoder.Decode("", 58876);
		default:
			return string.Format(StringDecoder.Decode("", 62693), (int)value);
		}
	}
	/// <summary>
	/// Labels the six named Mode cases. Unknown has its own case, so it gets a named text rather
	/// than the integer fallback used for values that match no case.
	/// </summary>
	public static string ToAcqQueueText(this Mode value) {
		switch (value) {
		case Mode.None: return StringDecoder.Decode("", 58644);
		case Mode.Read: return StringDecoder.Decode("", 57980);
		case Mode.Write: return StringDecoder.Decode("", 61037);
		case Mode.Append: return StringDecoder.Decode("", 59890);
		case Mode.Sync: return StringDecoder.Decode("", 62847);
		case Mode.Unknown: return StringDecoder.Decode("", 60484);
		default:
			return string.Format(StringDecoder.Decode("", 57591), (int)value);
		}
	}
	/// <summary>
	/// Labels the 13 named PixelNamespaceValue cases. The switch compares exact values only, so a
	/// value that matches no case, for example 0 if no case is zero, reaches the default and prints
	/// its integer.
	/// </summary>
	public static string ToPayloadTypeText(this PixelNamespaceValue value) {
		switch (value) {
		case PixelNamespaceValue.Value1: return StringDecoder.Decode("", 62805);
		case PixelNamespaceValue.Value2: return StringDecoder.Decode("", 63461);
		case PixelNamespaceValue.Value3: return StringDecoder.Decode("", 60226);
		case PixelNamespaceValue.Value4: return StringDecoder.Decode("", 59321);
		case PixelNamespaceValue.Value5: return StringDecoder.Decode("", 59972);
		case PixelNamespaceValue.Value6: return StringDecoder.Decode("", 63403);
		case PixelNamespaceValue.Value7: return StringDecoder.Decode("", 62578);
		case PixelNamespaceValue.Value8: return StringDecoder.Decode("", 61605);
		case PixelNamespaceValue.Value9: return StringDecoder.Decode("", 59176);
		case PixelNamespaceValue.Value10: return StringDecoder.Decode("", 59446);
		case PixelNamespaceValue.Value11: return StringDecoder.Decode("", 58297);
		case PixelNamespaceValue.Value12: return StringDecoder.Decode("", 60639);
		case PixelNamespaceValue.Value13: return StringDecoder.Decode("", 61177);
		default:
			return string.Format(StringDecoder.Decode("", 60019), (int)value);
		}
	}
	/// <summary>
	/// Labels the ten named GenApiStatus cases, Success included. Unlike ToStatusText, this method
	/// has no separate zero check, so a zero value that matches no case goes to the integer format
	/// like any other unmatched value.
	/// </summary>
	public static string ToGenApiStatusText(this GenApiStatus value) {
		switch (value) {
		case GenApiStatus.Success: return StringDecoder.Decode("", 60930);
		case GenApiStatus.Error: return StringDecoder.Decode("", 61817);
		case GenApiStatus.InvalidHandle: return StringDecoder.Decode("", 59290);
		case GenApiStatus.InvalidArgument: return StringDecoder.Decode("", 60698);
		case GenApiStatus.NotImplemented: return StringDecoder.Decode("", 57635);
		case GenApiStatus.NotFound: return StringDecoder.Decode("", 58099);
		case GenApiStatus.AccessDenied: return StringDecoder.Decode("", 62596);
		case GenApiStatus.Timeout: return StringDecoder.Decode("", 62364);
		case GenApiStatus.Busy: return StringDecoder.Decode("", 59750);
		case GenApiStatus.OutOfMemory: return StringDecoder.Decode("", 61130);
		default:
			return string.Format(StringDecoder.Decode("", 60481), (int)value);
		}
	}
	/// <summary>
	/// Labels the 30 named Feature cases and formats the integer of any other value. Each call
	/// decodes its text anew, so callers that label the same value often pay the Decode cost every
	/// time.
	/// </summary>
	public static string ToNodeInfoText(this Feature value) {
		switch (value) {
		case Feature.Value1: return StringDecoder.Decode("", 60045);
		case Feature.Value2: return StringDecoder.Decode("", 60317);
		case Feature.Value3: return StringDecoder.Decode("", 59718);
		case Feature.Value4: return StringDecoder.Decode("", 57404);
		case Feature.Value5: return StringDecoder.Decode("", 59129);
		case Feature.Value6: return StringDecoder.Decode("", 60908);
		case Feature.Value7: return StringDecoder.Decode("", 61346);
		case Feature.Value8: return StringDecoder.Decode("", 62464);
		case Feature.Value9: return StringDecoder.Decode("", 57804);
		case Feature.Value10: return StringDecoder.Decode("", 57939);
		case Feature.Value11: return StringDecoder.Decode("", 62326);
		case Feature.Value12: return StringDecoder.Decode("", 62393);
		case Feature.Value13: return StringDecoder.Decode("", 62242);
		case Feature.Value14: return StringDecoder.Decode("", 62121);
		case Feature.Value15: return StringDecoder.Decode("", 61401);
		case Feature.Value16: return StringDecoder.Decode("", 62217);
		case Feature.Value17: return StringDecoder.Decode("", 59491);
		case Feature.Value18: return StringDecoder.Decode("", 61277);
		case Feature.Value19: return StringDecoder.Decode("", 63449);
		case Feature.Value20: return StringDecoder.Decode("", 58351);
		case Feature.Value21: return StringDecoder.Decode("", 57990);
		case Feature.Value22: return StringDecoder.Decode("", 57409);
		case Feature.Value23: return StringDecoder.Decode("", 62372);
		case Feature.Value24: return StringDecoder.Decode("", 59903);
		case Feature.Value25: return StringDecoder.Decode("", 59804);
		case Feature.Value26: return StringDecoder.Decode("", 60759);
		case Feature.Value27: return StringDecoder.Decode("", 59748);
		case Feature.Value28: return StringDecoder.Decode("", 63607);
		case Feature.Value29: return StringDecoder.Decode("", 58791);
		case Feature.Value30: return StringDecoder.Decode("", 60007);
		default:
			return string.Format(StringDecoder.Decode("", 58797), (int)value);
		}
	}
	/// <summary>
	/// Labels the 12 named ListSelector cases. Like every method here except ToStatusText, it ends
	/// in a default branch, so the switch itself returns on every path and no code follows it.
	/// </summary>
	public static string ToNodeListText(this ListSelector value) {
		switch (value) {
		case ListSelector.Value1: return StringDecoder.Decode("", 59090);
		case ListSelector.Value2: return StringDecoder.Decode("", 61363);
		case ListSelector.Value3: return StringDecoder.Decode("", 61312);
		case ListSelector.Value4: return StringDecoder.Decode("", 59936);
		case ListSelector.Value5: return StringDecoder.Decode("", 57767);
		case ListSelector.Value6: return StringDecoder.Decode("", 59137);
		case ListSelector.Value7: return StringDecoder.Decode("", 58483);
		case ListSelector.Value8: return StringDecoder.Decode("", 61538);
		case ListSelector.Value9: return StringDecoder.Decode("", 59382);
		case ListSelector.Value10: return StringDecoder.Decode("", 61090);
		case ListSelector.Value11: return StringDecoder.Decode("", 61614);
		case ListSelector.Value12: return StringDecoder.Decode("", 61638);
		default:
			return string.Format(StringDecoder.Decode("", 58004), (int)value);
		}
	}
}
