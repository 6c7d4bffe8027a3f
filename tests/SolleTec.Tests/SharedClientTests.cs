using System;
using System.Linq;
using System.Text;
using Daldavik.Security.VisualCryptography;
using Newtonsoft.Json;
using ProtoBuf;
using SharedClient;
using Xunit;

namespace SolleTec.Tests
{
    public class VCBinaryTests
    {
        static readonly byte[] Data = Encoding.ASCII.GetBytes("3DID device token 0123456789");

        [Fact]
        public void SharesJoinBackWithTheSeed()
        {
            // A new instance with the same seed joins what this one split.
            var vc = new VCBinary(50);
            var shares = vc.CreateShares(Data, 2);
            Assert.Equal(2, shares.Length);
            // A share alone is not the data.
            Assert.NotEqual(Data, shares[0]);
            Assert.Equal(Data, new VCBinary(50).JoinShares(shares));
        }

        [Fact]
        public void SharesJoinBackOnlyWithTheirKey()
        {
            var key = Encoding.ASCII.GetBytes("KEY");
            var shares = new VCBinary(52).CreateShares(Data, 3, key);
            Assert.Equal(Data, new VCBinary(52).JoinShares(shares, key));
            // A key one letter off doesn't give the data back.
            Assert.NotEqual(Data, new VCBinary(52).JoinShares(shares, Encoding.ASCII.GetBytes("KEZ")));
        }
    }

    public class SerializationServiceTests
    {
        readonly SerializationService service = new SerializationService();

        // The server answers with a Payload whose encrytedData is the JSON of the answer, as ASCII bytes.
        static Payload Answer(object value) =>
            new Payload { encrytedData = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(value)) };

        [Fact]
        public void ObjectBecomesJsonPayload()
        {
            var request = new DeleteAccountRequest { UserName = "alice" };
            var payload = service.ObjectToPayload(request);
            var back = JsonConvert.DeserializeObject<DeleteAccountRequest>(Encoding.ASCII.GetString(payload.encrytedData));
            Assert.Equal("alice", back.UserName);
            Assert.True(payload.timestamp > 0);
            Assert.Null(service.ObjectToPayload(null).encrytedData);
            // Non-ASCII text comes back whole through the service's own pair, with class code 0
            // for a plain string.
            Assert.Equal("José Müller", service.PayloadToObject(service.ObjectToPayload("José Müller"), "application/json", 0));
        }

        // The messages are protobuf contracts too: each contract's model builds, and a Payload comes back whole.
        [Fact]
        public void EveryProtoContractRoundTrips()
        {
            var contracts = typeof(Payload).Assembly.GetTypes().Where(t => t.IsClass && t.IsDefined(typeof(ProtoContractAttribute), false)).ToList();
            // Adding or removing a contract changes this count.
            Assert.Equal(19, contracts.Count);
            // Each default instance is cloned, which fails if its contract's model can't be built.
            foreach (var t in contracts) ProtoBuf.Meta.RuntimeTypeModel.Default.DeepClone(Activator.CreateInstance(t));
            var back = Serializer.DeepClone(new Payload { encrytedData = new byte[] { 1, 2 }, identifier = "id", timestamp = 7 });
            Assert.Equal(new byte[] { 1, 2 }, back.encrytedData);
            Assert.Equal(("id", 7L), (back.identifier, back.timestamp));
        }

        /// <summary>
        /// Answer encodes as ASCII, so values read here must be ASCII; any other character would
        /// become '?'.
        /// </summary>
        T Read<T>(T value, int classCode) =>
            (T)service.PayloadToObject(Answer(value), "application/json", classCode);

        [Fact]
        public void EachClassCodeReadsItsAnswer()
        {
            Assert.Equal("share1,share2", Read("share1,share2", 0));
            Assert.Equal("Bank", Read(new SolleTecInfo { ApplicationName = "Bank" }, 1).ApplicationName);
            Assert.True(Read(true, 2));
            Assert.Equal("uid1", Read(new SolleTecCode { uid = "uid1" }, 3).uid);
            Assert.Equal(AuthStatus.Approved, Read(new AuthenticationStatus { status = AuthStatus.Approved }, 4).status);
            Assert.Equal("bob", Read(new BalanceEnquiry { Username = "bob" }, 5).Username);
            Assert.Equal("eve", Read(new ConsumeResponse { ConsumerUserName = "eve" }, 6).ConsumerUserName);
            // Class codes run from 0 to 6; 7 gives null.
            Assert.Null(service.PayloadToObject(Answer(true), "application/json", 7));
        }
    }
}
