/*
 * Checks how the entity classes turn batch results into the add-in's answer, how the FabPro
 * response decides that an error page can be ignored, how an item query is written as JSON, and
 * how a drawing read from the service becomes drawing info. Each test builds its objects directly
 * and inspects them or their Newtonsoft.Json output, with no network or pipe involved.
 */
using IxviDex.Entities;
using IxviDex.Entities.Messages.ResponseMessages;
using IxviDex.Entities.Requests;
using IxviDex.Entities.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net;
using Xunit;

public class EntitiesTests
{
    /// <summary>
    /// Builds a batch answer with one successful drawing group, one failed work-item group and one
    /// successful conduit group with no results. All three groups carry package 7.
    /// </summary>
    [Fact]
    public void BatchResultsBecomeTheAnswerToTheAddIn()
    {
        var response = new BatchResponse();
        response.Drawings.Add(new ResponseData<DrawingDataMessage>(ResponseStatus.Successed, 7,
            new List<DrawingDataMessage> { new DrawingDataMessage { Id = 1, OriginalName = "A-1", DrawingName = "A1", PackageId = 7, Area = "North" } }));
        response.FabProObjects.Add(new ResponseData<FabProDataMessage>(ResponseStatus.Failed, 7,
            new List<FabProDataMessage> { new FabProDataMessage { Id = 5, GloballyUniqueId = "g-5" } }));
        response.ConduitBendInfos.Add(new ResponseData<ConduitDataMessage>(ResponseStatus.Successed, 7, new List<ConduitDataMessage>()));

        // The test expects Status to keep what came before. Two Successed values read back as
        // Successed, a Failed after them reads back as Warning, and a later Successed leaves
        // Warning in place.
        response.Status = ResponseStatus.Successed;
        response.Status = ResponseStatus.Successed;
        Assert.Equal(ResponseStatus.Successed, response.Status);
        response.Status = ResponseStatus.Failed;
        Assert.Equal(ResponseStatus.Warning, response.Status);
        response.Status = ResponseStatus.Successed;
        Assert.Equal(ResponseStatus.Warning, response.Status);

        // The serialized message drops ConduitBendInfos even though a group was added for it. The
        // drawing leaves out Area, and the group's package id 7 appears both on the group and on
        // the drawing.
        var json = JObject.Parse(JsonConvert.SerializeObject(response.AsResponseMessage()));
        Assert.Equal((int)ResponseStatus.Warning, (int)json["Status"]);
        Assert.Null(json["ConduitBendInfos"]);
        var drawing = (JObject)json["Drawings"][0]["Results"][0];
        Assert.Equal(1, (int)drawing["Id"]);
        Assert.Equal("A-1", (string)drawing["OriginalName"]);
        Assert.Equal("A1", (string)drawing["DrawingName"]);
        Assert.Equal(7, (int)drawing["PackageId"]);
        Assert.Null(drawing["Area"]);
        Assert.Equal(7, (int)json["Drawings"][0]["PackageId"]);
        Assert.Equal((int)ResponseStatus.Failed, (int)json["FabProObjects"][0]["Status"]);
        Assert.Equal("g-5", (string)json["FabProObjects"][0]["Results"][0]["GloballyUniqueId"]);
    }

    /// <summary>
    /// Only the combination passes: status 502 and a body with the proxy page's title and its
    /// upstream-server text. The same page with status 500 fails, as does a JSON body that merely
    /// mentions the title, or the title alone without the rest of the page.
    /// </summary>
    [Fact]
    public void OnlyA502ProxyPageIsAnIgnorableError()
    {
        var page = "<html><head>\r\n<title>502 Proxy Error</title>\n</head><body>\n<p>The proxy server received an\r\ninvalid response from an upstream server.<br/></p></body></html>";
        var fabPro = new FabProResponse();

        Assert.True(fabPro.IsIgnorableError(new ErrorResponse { Status = HttpStatusCode.BadGateway, Content = page }));
        Assert.False(fabPro.IsIgnorableError(new ErrorResponse { Status = HttpStatusCode.InternalServerError, Content = page }));
        Assert.False(fabPro.IsIgnorableError(new ErrorResponse { Status = HttpStatusCode.BadGateway, Content = "{\"message\": \"502 Proxy Error\"}" }));
        Assert.False(fabPro.IsIgnorableError(new ErrorResponse { Status = HttpStatusCode.BadGateway, Content = "<title>502 Proxy Error</title>" }));
    }

    [Fact]
    public void ItemQueryJoinsIdsAndLeavesUnsetOnesOut()
    {
        // Job id 42 becomes the string "42" and the null package id is left out. In the drawing
        // ids, the null between 3 and 12 becomes an empty slot, giving "3,,12".
        var json = JObject.Parse(JsonConvert.SerializeObject(new ItemDataRequest(42, null, new int?[] { 3, null, 12 })));

        Assert.Equal("42", (string)json["job_ids"]);
        Assert.Null(json["package_ids"]);
        Assert.Equal("3,,12", (string)json["drawing_ids"]);
        // These three values are fixed by the request itself and don't come from the constructor's
        // arguments.
        Assert.Equal("fab", (string)json["app_type"]);
        Assert.False((bool)json["is_assigned"]);
        Assert.Equal(0, (int)json["grouped"]);
        // An empty drawing-id array leaves drawing_ids out entirely rather than writing an empty
        // string.
        Assert.Null(JObject.Parse(JsonConvert.SerializeObject(new ItemDataRequest(null, 1, new int?[0])))["drawing_ids"]);
    }

    [Fact]
    public void DrawingResponseNameBecomesDrawingName()
    {
        // The service's snake_case keys map onto the response, and its "name" becomes DrawingName.
        // The JSON has no area, so Area comes back as the string "NULL" rather than null.
        var drawing = JsonConvert.DeserializeObject<DrawingResponse>("{\"id\": 3, \"name\": \"A1\", \"original_name\": \"A-1\", \"package_id\": 7, \"job_id\": 2}").AsDrawingInfo();

        Assert.Equal("A1", drawing.DrawingName);
        Assert.Equal("A-1", drawing.OriginalName);
        Assert.Equal(3, drawing.Id);
        Assert.Equal(7, drawing.PackageId);
        Assert.Equal("NULL", drawing.Area);
    }
}
