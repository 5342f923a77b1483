/*
 * The contract for the application front end: the navigation menu of permitted resources, plus
 * report-driven data listing, fetching, adding and statistics. Raw JSON bodies are passed
 * alongside the DTOs.
 */
using Microsoft.AspNetCore.Mvc;
using Model;

namespace Business.App
{
    public interface IAppService
    {
        Result<NAV> FetchAppNAVList(FetchAppNAVListDto dto);
        Result<System.Collections.ArrayList> FetchDataList(FetchDataListDto dto, System.Text.Json.JsonElement postJSON);
        Result<Model.FormField> FetchData(FetchDataDto dto);
        Result<int> AddData(AddDataDto dto, System.Text.Json.JsonElement postJSON);
        Result<System.Collections.ArrayList> Statistic(StatisticDto dto, System.Text.Json.JsonElement postJSON);
    }
}
