// Stand-in for the sale's server: one SignalR hub on the address in appsettings.json, doing the
// sale's bookkeeping for real and reading deposits from the chain's node.
using System;
using LunarMint.HubStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
builder.Services.AddCors(options => options.AddDefaultPolicy(policy => policy.WithOrigins(builder.Configuration["ClientOrigin"]).AllowAnyHeader().AllowAnyMethod().AllowCredentials()));
builder.Services.AddSingleton(new Sale(builder.Configuration.GetSection("Sale").Get<SaleSettings>()));

var app = builder.Build();
app.UseCors();
app.MapHub<SaleHub>("/hub");
app.Run();

namespace LunarMint.HubStandIn
{
    public class SaleSettings
    {
        public string CollectionName { get; set; }
        public string SaleName { get; set; }
        public int ChainId { get; set; }
        public string ChainName { get; set; }
        public string ChainShortName { get; set; }
        public string RpcUrl { get; set; }
        public string DepositAddress { get; set; }
        public decimal MintPrice { get; set; }
        public int MaxPerWallet { get; set; }
        public int Supply { get; set; }
        public string[] Allowlist { get; set; } = Array.Empty<string>();
        public DateTimeOffset? StartTime { get; set; }
        public int ReceiptAttempts { get; set; }
        public int ReceiptPollMilliseconds { get; set; }
    }
}
