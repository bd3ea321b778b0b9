/*
 * Creates a placemark at a clicked map point. Execute builds a PlacemarkContext with an empty
 * name, altitude 0 and a fixed icon, then uploads it through the provider. It then opens the
 * property panel on it with confirmation and records one created placemark in statistics.
 */
using System.Collections.Generic;
using Enviroment;
using MVC.EntityProperty;
using MVC.Models.Builders;
using Statistics;
using UnityEngine;

namespace MVC.Controllers.EntityFactory
{
  public class PlacemarkCreator : EntityCreator
  {
    private readonly PropPanelController _propPanelController;
    private readonly PlacemarkContextBuilder _builder = new PlacemarkContextBuilder();

    public PlacemarkCreator(EntityUploadProvider provider, PropPanelController propPanelController) : base(provider)
    {
      _propPanelController = propPanelController;
    }

    /// <summary>
    /// Because this is async void, the caller cannot await completion, and exceptions from the
    /// awaited steps do not return to it.
    /// </summary>
    public override async void Execute(MapEnviroment mapEnviroment)
    {
      var name = "";
      var position = mapEnviroment.ArcGISPoint.ToGeoPoint();
      // Height is forced to 0 whatever the clicked point's altitude was.
      position.Altitude = 0;
      string url = "http://maps.google.com/mapfiles/kml/paddle/blu-circle.png";

      PlacemarkContext context = await _builder.Build(
        name: name,
        point: position,
        fontColor: 0,
        color: 0,
        iconUrl: url
      );

      await Provider.CreateEntities(new List<IEntityClipContext> { context });

      _propPanelController.OpenPanel(context, showConfirm: true);

      await StatisticsCollector.Instance.CollectPlacemarksCreated(1);
    }

    public override void Undo()
    {
    }
  }
}
