// Stand-in: the maker's web service. Its requests and replies come with the web-service issue.
var app = Microsoft.AspNetCore.Builder.WebApplication.CreateBuilder(args).Build();
app.Run();
