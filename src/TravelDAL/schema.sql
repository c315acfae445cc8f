CREATE TABLE IF NOT EXISTS "TravelRoute" (
    "RouteId" serial PRIMARY KEY,
    "RouteName" text
);

CREATE TABLE IF NOT EXISTS "TravelScenery" (
    "SceneryId" serial PRIMARY KEY,
    "RouteId" int NOT NULL DEFAULT 0,
    "SceneryName" text,
    "Lat" double precision NOT NULL DEFAULT 0,
    "Lng" double precision NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS "TravelMeta" (
    "TravelMetaId" serial PRIMARY KEY,
    "ObjectKind" int NOT NULL,
    "ObjectId" int NOT NULL,
    "MetaKey" text,
    "MetaValue" text
);
