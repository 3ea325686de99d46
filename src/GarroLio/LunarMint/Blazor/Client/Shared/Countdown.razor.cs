using CloudNimble.EasyAF.Core;
using GarroLio.Lunar.Core.Models;
using GarroLio.LunarMint.Blazor.Client.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using Nethereum.Contracts;
using Nethereum.Hex.HexTypes;
using Nethereum.RPC.Eth.DTOs;
using System;
using System.Numerics;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;

namespace GarroLio.LunarMint.Blazor.Client.Shared
{
    public partial class Countdown : ComponentBase, IDisposable
    {
        [Inject] private NavigationManager navigationManager { get; set; }
        /// <summary>
        /// Each Countdown has its own timer, made in OnInitializedAsync and disposed with the
        /// component.
        /// </summary>
        Timer timer;

        AssetSaleSummary tokenSaleStatus;
        /// <summary>
        /// Setting the status starts the timer only when it needs one and stops it otherwise,
        /// including when the value is null.
        /// </summary>
        [Parameter]
        public AssetSaleSummary Status { 
            get { return tokenSaleStatus; }
            set
            {
                tokenSaleStatus = value;
                if (value != null && value.RequiresTimer)
                {
                    timer?.Start();
                }
                else
                {
                    timer?.Stop();
                }
            }
        }

        [Parameter]
        public Action CountdownExpiredAction { get; set; }

        /// <summary>
        /// Runs on a timer thread, so the re-render goes through InvokeAsync; once NextDate has
        /// passed it calls the expiry action once and stops the timer; a later status that needs
        /// a timer starts it again.
        /// </summary>
        public void CountDownTimer(object source, ElapsedEventArgs e)
        {
            InvokeAsync(StateHasChanged);
            if (Status?.NextDate < DateTimeOffset.UtcNow)
            {
                CountdownExpiredAction?.Invoke();
                timer.Stop();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // Ticks every second to refresh the humanized countdown text, only when the status
            // needs a timer.
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += CountDownTimer;
            timer.Enabled = Status != null && Status.RequiresTimer;
        }

        public void Dispose()
        {
            timer?.Dispose();
        }

    }
}
