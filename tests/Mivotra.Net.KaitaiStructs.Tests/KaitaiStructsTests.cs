/*
 * Tests for the Kaitai parsers of device replies and for the one request encoder. Helpers build
 * big-endian fields and the two record layouts: capability entries whose length covers the payload
 * only, and user-settings records whose length includes their 4-byte header. Each test builds a
 * reply byte by byte and checks the typed values parsed from it. Other tests check that truncated
 * input raises EndOfStreamException, and that every reply type has the (KaitaiStream,
 * KaitaiStruct) constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Kaitai;
using Mivotra.Net.KaitaiStructs;
using Mivotra.Net.KaitaiStructs.Primitives;
using Xunit;
using Group = Mivotra.Net.KaitaiStructs.ConfAdvUserSettingsResponse.UserGroupEnum;
using Type = Mivotra.Net.KaitaiStructs.ConfAdvUserSettingsResponse.UserTypeEnum;

public class KaitaiStructsTests
{
    /// <summary>
    /// Keeps only the low 16 bits, with the high byte first: 0x0123 gives 01 23.
    /// </summary>
    private static byte[] Be16(int v) => new[] { (byte) (v >> 8), (byte) v };
    private static byte[] Be32(uint v) => new[] { (byte) (v >> 24), (byte) (v >> 16), (byte) (v >> 8), (byte) v };
    private static byte[] Join(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

    // capabilities: tag id, payload length, payload
    private static byte[] Cap(int tag, params byte[] payload) => Join(Be16(tag), Be16(payload.Length), payload);

    // user settings: length counting the 4-byte header, tag, payload
    private static byte[] Rec(int tag, byte[] payload) => Join(Be16(payload.Length + 4), Be16(tag), payload);

    /// <summary>
    /// No password record (tag 4) is written, so users built here parse with a null Password.
    /// </summary>
    private static byte[] User(string name, Type type, Group group, uint expires) => Join(
        Rec(1, Encoding.UTF8.GetBytes(name)), Rec(2, Be32((uint) type)), Rec(3, Be32((uint) group)), Rec(5, Be32(expires)));

    [Fact]
    public void DeviceCapabilitiesReplyParsesIntoTypedEntries()
    {
        // The leading 32-bit count says four entries follow; the unknown tag 0x7FFF sits between
        // known ones to show that parsing carries on past it.
        byte[] reply = Join(Be32(4), Cap(1, 2), Cap(13, 2), Cap(0x7FFF, 0xAA, 0xBB), Cap(36, 1));

        var caps = new ConfDeviceCapabilitiesResponse(new KaitaiStream(reply), null);

        Assert.Equal(4u, caps.TagCount);
        Assert.Equal(ConfDeviceCapabilitiesResponse.DeviceTypeTagEnum.Camera, ((ConfDeviceCapabilitiesResponse.TagDeviceTypeTag) caps.Tags[0].Data).Value);
        Assert.Equal(ConfDeviceCapabilitiesResponse.PlatformTypeTagEnum.Cpp4, ((ConfDeviceCapabilitiesResponse.TagPlatformTypeTag) caps.Tags[1].Data).Value);
        Assert.Equal(new byte[] { 0xAA, 0xBB }, caps.Tags[2].Data); // unknown tags keep their bytes
        Assert.True(caps.IsInForcePasswordMode);
        Assert.False(new ConfDeviceCapabilitiesResponse(new KaitaiStream(Join(Be32(1), Cap(36, 0))), null).IsInForcePasswordMode);
    }

    [Fact]
    public void UserListAndUserSettingsRepliesParse()
    {
        byte[] alice = User("alice", Type.Password, Group.Service, 3600);
        byte[] bob = User("bob", Type.Certificate, Group.Live, 0);
        // Tag-0 records hold users. The tag-7 record in between doesn't become an item, so the
        // list has exactly two.
        byte[] reply = Join(Rec(0, alice), Rec(7, new byte[] { 1, 2, 3 }), Rec(0, bob));

        var list = new ConfAdvUserSettingsListResponse(new KaitaiStream(reply), null);

        Assert.Equal(new[] { "alice", "bob" }, list.Items.Select(u => u.UserName).ToArray());
        // Assert.Equal compares enum values by number, so names that differ from the ones written
        // still pass when they carry the same number.
        Assert.Equal(new[] { Group.Administrator, Group.Viewer }, list.Items.Select(u => u.UserGroup).ToArray());
        Assert.Equal(new[] { Type.Password, Type.Certificate }, list.Items.Select(u => u.UserType).ToArray());

        var single = new ConfAdvUserSettingsResponse(new KaitaiStream(alice), null);
        Assert.Equal(3600u, single.ExpiresInSeconds);
        Assert.Null(single.Password);
    }

    [Fact]
    public void CreateUserRequestEncodesTaggedRecords()
    {
        var request = new ConfAdvUserSettingsRequest("ab", "xy", Group.Administrator);

        // The outer length 0x20 is 32: the 4-byte header plus records of 6, 8, 8 and 6 bytes.
        byte[] expected =
        {
            0x00, 0x20, 0x00, 0x00,
            0x00, 0x06, 0x00, 0x01, (byte) 'a', (byte) 'b',
            0x00, 0x08, 0x00, 0x02, 0x00, 0x00, 0x00, 0x01,
            0x00, 0x08, 0x00, 0x03, 0x00, 0x00, 0x00, 0x03,
            0x00, 0x06, 0x00, 0x04, (byte) 'x', (byte) 'y',
        };
        Assert.Equal(expected, request.ToBytes());

        var written = new MemoryStream();
        request.WriteTo(written);
        Assert.Equal(expected, written.ToArray());
        // A null target is rejected with ArgumentNullException rather than being ignored.
        Assert.Throws<ArgumentNullException>(() => request.WriteTo(null));

        // the device echoes this layout in its user list
        var user = new ConfAdvUserSettingsListResponse(new KaitaiStream(expected), null).Items.Single();
        Assert.Equal(("ab", "xy", Group.Service, Type.Password), (user.UserName, user.Password, user.UserGroup, user.UserType));
    }

    [Fact]
    public void PrimitivesReadBigEndianValues()
    {
        Assert.Equal(7, new TOctet(new KaitaiStream(new byte[] { 7 }), null).Value);
        Assert.Equal(0x01020304u, new TDword(new KaitaiStream(new byte[] { 1, 2, 3, 4 }), null).Value);
        // Reading stops at the NUL padding, so the trailing zero bytes are not part of the value.
        Assert.Equal("10.0.0.1", new PStringASCII(new KaitaiStream(Encoding.ASCII.GetBytes("10.0.0.1\0\0\0")), null).Value);
        // With no terminator, the string runs to the end of the stream.
        Assert.Equal("fe80::1", new PStringASCII(new KaitaiStream(Encoding.ASCII.GetBytes("fe80::1")), null).Value);
    }

    [Fact]
    public void EveryReplyTypeHasTheConstructorTheWebHostCalls()
    {
        foreach (var type in new[] { typeof(EmptyResponse), typeof(TOctet), typeof(TDword), typeof(PStringASCII),
                     typeof(ConfDeviceCapabilitiesResponse), typeof(ConfAdvUserSettingsListResponse), typeof(ConfAdvUserSettingsResponse),
                     typeof(ConfAdvUserOptionsResponse), typeof(ConfAccessPasswordPolicyResponse), typeof(ConfAccessProtectionEnforcementResponse) })
        {
            Assert.True(typeof(KaitaiStruct).IsAssignableFrom(type), type.Name);
            // The check is made by reflection, on the exact constructor signature the tests name
            // for the web host.
            Assert.NotNull(type.GetConstructor(new[] { typeof(KaitaiStream), typeof(KaitaiStruct) }));
        }
        // An empty stream is enough for the empty reply.
        Assert.NotNull(new EmptyResponse(new KaitaiStream(new byte[0]), null));
    }

    [Fact]
    public void TruncatedRepliesRaiseInsteadOfGivingValues()
    {
        byte[] oneOfTwoTags = Join(Be32(2), Cap(1, 2));
        // The count promises two entries and only one is present, so reading the second runs past
        // the end.
        Assert.Throws<EndOfStreamException>(() => new ConfDeviceCapabilitiesResponse(new KaitaiStream(oneOfTwoTags), null));

        byte[] shortPayload = Join(Be16(1), Be16(4), new byte[] { 9 }); // length 4, one byte of 4 present
        Assert.Throws<EndOfStreamException>(() => new ConfDeviceCapabilitiesResponse(new KaitaiStream(Join(Be32(1), shortPayload)), null));

        // Twelve bytes keep the outer header (4), the name record's header (4) and only "caro" of
        // "carol", so the parse fails partway through the name.
        byte[] userRecordCut = Rec(0, User("carol", Type.Password, Group.User, 0)).Take(12).ToArray();
        Assert.Throws<EndOfStreamException>(() => new ConfAdvUserSettingsListResponse(new KaitaiStream(userRecordCut), null));
    }
}
