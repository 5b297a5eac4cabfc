using System.IO;
using System.Collections.Generic;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Clients;
using Landevio.eBinder.Models;
using Newtonsoft.Json;
using Xunit;
namespace QueueTests {
public class Scratch : IClassFixture<BinderFixture> {
  BinderFixture f; public Scratch(BinderFixture f){this.f=f;}
  [Fact] public void Dump() {
    var w = new StringWriter();
    var api = new ApiClient(new HmacAuthenticationProvider("http://127.0.0.1:5999/", "ann@example.com", "ann-hmac-key"));
    //("6a1b2c3d4e5f60718293a4b5", new { name = "S" })));
    w.WriteLine(JsonConvert.SerializeObject(api.StudyStartup("6a1b2c3d4e5f60718293a4b5", new { name = "S" })));
    w.WriteLine(JsonConvert.SerializeObject(api.SignatureRequests("6a1b2c3d4e5f60718293a4b5", "c1", new List<SignatureRequestModel>{ new SignatureRequestModel{UserId="5f0c1a2b3c4d5e6f7a8b9c01"}})));
    File.WriteAllText("/tmp/scratch.txt", w.ToString());
  }
}}
