// The JS functions that the app calls through IJSRuntime.

// CultureManager: the chosen culture is kept in localStorage
window.blazorCulture = {
    get: () => window.localStorage['BlazorCulture'],
    set: (value) => window.localStorage['BlazorCulture'] = value
};

// PrintPanel: shows a rendered report in a new window, and prints it when asked
window.PRINT = {
    print: function (markup, printReport) {
        const w = window.open('', '_blank');
        if (!w) return;
        const styles = Array.from(document.querySelectorAll('link[rel="stylesheet"]'))
            .map(l => '<link rel="stylesheet" href="' + l.href + '" />').join('');
        w.document.open();
        w.document.write('<!DOCTYPE html><html><head><meta charset="utf-8" /><title>' + document.title + '</title>'
            + styles + '</head><body class="print-report">' + markup + '</body></html>');
        w.document.close();
        if (printReport) {
            w.onload = () => { w.focus(); w.print(); };
        }
    }
};

// AbsenceFollowUp: saves a CSV built in .NET (base64) as a file
window.downloadCsv = function (base64, fileName) {
    const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
    const url = URL.createObjectURL(new Blob([bytes], { type: 'text/csv;charset=utf-8' }));
    const a = document.createElement('a');
    a.href = url;
    a.download = fileName;
    document.body.appendChild(a);
    a.click();
    a.remove();
    URL.revokeObjectURL(url);
};

// GeoMap: one Leaflet map with circle markers
window.leafletInterop = {
    map: null,
    markers: null,
    initMap: function (elementId, lat, lng, zoom) {
        this.dispose();
        this.map = L.map(elementId).setView([lat, lng], zoom);
        L.tileLayer('https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png', {
            maxZoom: 19,
            attribution: '&copy; OpenStreetMap'
        }).addTo(this.map);
        this.markers = L.featureGroup().addTo(this.map);
    },
    clearMarkers: function () {
        if (this.markers) this.markers.clearLayers();
    },
    addMarker: function (lat, lng, color, popupHtml, radius) {
        if (!this.markers) return;
        L.circleMarker([lat, lng], { radius: radius, color: color, fillColor: color, fillOpacity: 0.7, weight: 1 })
            .bindPopup(popupHtml)
            .addTo(this.markers);
    },
    fitBounds: function () {
        if (this.map && this.markers && this.markers.getLayers().length > 0) {
            this.map.fitBounds(this.markers.getBounds(), { padding: [20, 20] });
        }
    },
    dispose: function () {
        if (this.map) {
            this.map.remove();
            this.map = null;
            this.markers = null;
        }
    }
};
