"""Stand-in for the flask_cors package, which moto_server imports and which cannot be installed
here: no browser talks to the local S3 stand-in, so CORS(app) hands the app back unchanged."""


def CORS(app, *args, **kwargs):
    return app
