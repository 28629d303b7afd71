// Stand-in for Google.Apis.Calendar.v3's CalendarList and Events resources: the two list requests
// the plug-in sends (GET users/me/calendarList and GET calendars/{calendarId}/events), with the
// query parameters it sets.
using System.Globalization;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Calendar.v3;

/// <summary>A GET request whose parameters are the properties marked [RequestParameter].</summary>
public abstract class CalendarBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
{
    /// <summary>
    /// Unlike the library's base request, this one registers none of the standard query parameters
    /// such as alt, fields, key or prettyPrint, so a request takes only those its own
    /// InitParameters adds.
    /// </summary>
    protected CalendarBaseServiceRequest(IClientService service) : base(service)
    {
    }

    public override string HttpMethod => "GET";

    protected void AddParameter(string name, string type, bool required = false) =>
        RequestParameters.Add(name, new Parameter { Name = name, IsRequired = required, ParameterType = type });
}

public class CalendarListResource
{
    private readonly IClientService _service;

    public CalendarListResource(IClientService service) => _service = service;

    public virtual ListRequest List() => new(_service);

    public class ListRequest : CalendarBaseServiceRequest<Data.CalendarList>
    {
        public ListRequest(IClientService service) : base(service) => InitParameters();

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string? PageToken { get; set; }

        public override string MethodName => "list";
        public override string RestPath => "users/me/calendarList";

        /// <summary>
        /// Only pageToken is registered here, whereas the library's request also takes maxResults,
        /// showDeleted, showHidden and more.
        /// </summary>
        protected override void InitParameters()
        {
            base.InitParameters();
            AddParameter("pageToken", "query");
        }
    }
}

public class EventsResource
{
    private readonly IClientService _service;

    public EventsResource(IClientService service) => _service = service;

    public virtual ListRequest List(string calendarId) => new(_service, calendarId);

    public class ListRequest : CalendarBaseServiceRequest<Data.Events>
    {
        public ListRequest(IClientService service, string calendarId) : base(service)
        {
            CalendarId = calendarId;
            InitParameters();
        }

        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; private set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string? PageToken { get; set; }

        [RequestParameter("showDeleted", RequestParameterType.Query)]
        public virtual bool? ShowDeleted { get; set; }

        [RequestParameter("singleEvents", RequestParameterType.Query)]
        public virtual bool? SingleEvents { get; set; }

        /// <summary>RFC 3339 text of <see cref="TimeMinDateTimeOffset"/>, as sent.</summary>
        [RequestParameter("timeMin", RequestParameterType.Query)]
        public virtual string? TimeMinRaw { get; private set; }

        [RequestParameter("timeMax", RequestParameterType.Query)]
        public virtual string? TimeMaxRaw { get; private set; }

        public virtual DateTimeOffset? TimeMinDateTimeOffset
        {
            get => TimeMinRaw is null ? null : DateTimeOffset.Parse(TimeMinRaw, CultureInfo.InvariantCulture);
            set => TimeMinRaw = value?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
        }

        public virtual DateTimeOffset? TimeMaxDateTimeOffset
        {
            get => TimeMaxRaw is null ? null : DateTimeOffset.Parse(TimeMaxRaw, CultureInfo.InvariantCulture);
            set => TimeMaxRaw = value?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
        }

        public override string MethodName => "list";
        public override string RestPath => "calendars/{calendarId}/events";

        protected override void InitParameters()
        {
            base.InitParameters();
            AddParameter("calendarId", "path", true);
            AddParameter("pageToken", "query");
            AddParameter("showDeleted", "query");
            AddParameter("singleEvents", "query");
            AddParameter("timeMin", "query");
            AddParameter("timeMax", "query");
        }
    }
}
